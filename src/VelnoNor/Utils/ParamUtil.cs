/*
 * Turns query conditions into SQL where-text with named parameters, and adds each parameter to a
 * Spring.Data parameter builder as it goes. The conditions come as XML nodes, as QueryFieldData
 * trees or as filter expressions. The static dialect and provider are shared by every method, so
 * setDbDialect and setDbProvider must run before any clause or parameter is built; the dialect
 * supplies the parameter prefix and the IN, date and time text. GetQueryChildClause recurses over
 * And/Or groups and hands each leaf to GetQueryClauseWithoutChild, and a ref counter keeps
 * placeholder names and parameter names in step. The where methods append to a where builder the
 * caller owns and number new parameters from the builder's current count.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml;
using SelvaNo;
using SelvaNo.Base;
using AlveLix;
using Spring.Data;
using Spring.Data.Common;
using Spring.Data.Core;
namespace VelnoNor.Utils
{
	/// <summary>
	/// 工具类
	/// </summary>
	public class ParamUtil
	{
		/// <summary>
		/// 数据库方言
		/// </summary>
		private static IDbDialect dbDialect;

		/// <summary>
		/// Provider given to every DbParameters and DbParametersBuilder created here; it stays null
		/// until setDbProvider runs.
		/// </summary>
		private static IDbProvider dbProvider;

		public static IDbCommandCreator getDBCommand()
		{
			return null;
		}

		public static IDbDialect getDbDialect()
		{
			// Returns the dialect last passed to setDbDialect, or null before that;
			// ReadValueSetParameter reads it once, in a field initializer, so an instance keeps
			// the dialect that was current when it was built.
			return ParamUtil.dbDialect;
		}

		/// <summary>
		/// 获得参数构造器实例这个实例可以用来创建参数,或者构造参数列表
		/// </summary>
		/// <returns></returns>
		public static IDbParameters getDbParameters()
		{
			// Each call builds a new parameter set over the shared provider, so parameters from
			// separate calls are never pooled.
			return new DbParameters(dbProvider);
		}

		/// <summary>
		/// 获得参数构造器实例这个实例可以用来创建参数,或者构造参数列表
		/// </summary>
		/// <returns></returns>
		public static IDbParametersBuilder getDbParametersBuilder()
		{
			// Each call gives a new builder; the query methods below take its existing parameter
			// count as the next index, so one builder has to be reused for all clauses of one
			// statement.
			return new DbParametersBuilder(dbProvider);
		}

		/// <summary>
		/// Dispatches on the parsed BelongTo code to the matching structure's GetElement lookup; a
		/// code outside the four cases yields null instead of an error.
		/// </summary>
		public static PanElementInterface getPanElement(string belongTo, string id)
		{
			switch (BelongTo.parse(belongTo))
			{
				case BelongTo.PAN_CARDWINDOW:
					return PanCardWindowStructure.GetElement(id);
				case BelongTo.PAN_CARD:
					return PanCardStructure.GetElement(id);
				case BelongTo.PAN_ROLE:
					return PanRoleStructure.GetElement(id);
				case BelongTo.PAN_OTHERWINDOW:
					return PanOtherWindowStructure.GetElement(id);
				default:
					return null;
			}
		}

        /// <summary>
        /// 方法是将xml结构的查询条件解析成sql语句
        /// 例如:
        /// input:
        /// <?xml version="1.0"?>  <Query> <Field Name="Card.ID"  Value="12" Type="String" Operator="="/> </Query>
        /// output:((Card.ID = :param_0))
        /// </summary>
        /// <param name="xnQueryClauseNode">
        /// 查询条件
        /// </param>
        /// <param name="clauseType">
        /// 条件的连接方式(Or/And)
        /// </param>
        /// <returns></returns>
        private static string GetQueryChildClause(XmlNode xnQueryClauseNode, IDbParametersBuilder paramBuilder, ref int index,string clauseType)
        {
            // Builds one parenthesised group. For "Or" or "And" it recurses into every child node
            // and joins their groups with that word. For any other clause type, including the
            // empty string, it treats the node itself as a leaf. The match is case-sensitive, so
            // "and" takes the leaf path. index is passed by ref so placeholders stay unique across
            // the whole tree. Example: an And node with leaves A and B gives, spaces aside, "( ( A
            // ) And ( B ) )", with A using param_0 and B param_1.
            System.Text.StringBuilder result = new StringBuilder();
            int childIndex = 0;
            result.Append(" ( ");
            switch (clauseType)
            {
                case "Or":

                    foreach (XmlNode childnode in xnQueryClauseNode.ChildNodes)
                    {
                        // The connective goes before every child except the first, so n children
                        // give n-1 connectives.
                        if (childIndex > 0)
                        {
                            result.Append(" " + clauseType + " ");
                        }
                        string childClauseType = "";
                        // A child without a ClauseType attribute gets the empty type and is
                        // therefore parsed as a leaf.
                        if (childnode.Attributes["ClauseType"] != null)
                        {
                            childClauseType=childnode.Attributes["ClauseType"].Value;
                        }
                        result.Append(GetQueryChildClause(childnode, paramBuilder, ref index,childClauseType));
                        childIndex++;
                    
                    }

                    break;
                case "And":
                     // Same walk as the Or case; only the word written between the children
                     // differs.
                     foreach (XmlNode childnode in xnQueryClauseNode.ChildNodes)
                     {
                         if (childIndex > 0)
                         {
                             result.Append(" " + clauseType + " ");
                         }
                         string childClauseType = "";
                         if (childnode.Attributes["ClauseType"] != null)
                         {
                             childClauseType = childnode.Attributes["ClauseType"].Value;
                         }
                         result.Append(GetQueryChildClause(childnode, paramBuilder, ref index, childClauseType));
                         childIndex++;

                     }

                     break;
                    default:

                        // Leaf case: the node's own attributes become a single condition inside
                        // the parentheses.
                        result.Append(GetQueryClauseWithoutChild(xnQueryClauseNode, paramBuilder, ref index));
                        break;
            }
            
            result.Append(" ) ");
            return result.ToString();
        }

       /// <summary>
        /// 方法是将结构化的查询条件解析成sql语句
        /// output:((Card.ID = :param_0))
        /// </summary>
        /// <param name="QueryClauseNode">
        /// 查询条件
        /// </param>
        /// <param name="clauseType">
        /// 条件的连接方式(Or/And)
        /// </param>
        /// <returns></returns>
        private static string GetQueryChildClause(QueryFieldData QueryClauseNode, IDbParametersBuilder paramBuilder, ref int index, string clauseType)
        {
            // Mirror of the XML overload over QueryFieldData trees. Children come from the
            // children list, which must be non-null for Or/And nodes because foreach over null
            // throws. A null ClauseType counts as empty and makes the child a leaf.
            System.Text.StringBuilder result = new StringBuilder();
            int childIndex = 0;
            result.Append(" ( ");
            switch (clauseType)
            {
                case "Or":

                    foreach (QueryFieldData childnode in QueryClauseNode.children)
                    {
                        if (childIndex > 0)
                        {
                            result.Append(" " + clauseType + " ");
                        }
                        string childClauseType = "";
                        if (childnode.ClauseType != null)
                        {
                            childClauseType = childnode.ClauseType;
                        }
                        result.Append(GetQueryChildClause(childnode, paramBuilder, ref index, childClauseType));
                        childIndex++;

                    }

                    break;
                case "And":
                    foreach (QueryFieldData childnode in QueryClauseNode.children)
                    {
                        if (childIndex > 0)
                        {
                            result.Append(" " + clauseType + " ");
                        }
                        string childClauseType = "";
                        if (childnode.ClauseType != null)
                        {
                            childClauseType = childnode.ClauseType;
                        }
                        result.Append(GetQueryChildClause(childnode, paramBuilder, ref index, childClauseType));
                        childIndex++;

                    }

                    break;
                default:

                    // Leaf case: Name, Type, Value and Operator of this node become a single
                    // condition.
                    result.Append(GetQueryClauseWithoutChild(QueryClauseNode, paramBuilder, ref index));
                    break;
            }

            result.Append(" ) ");
            return result.ToString();
        }

		/// <summary>
		/// 方法是将xml结构的查询条件怎样解析成sql语句
		/// 例如:name:Name^7 AND Age^2 
		/// </summary>
		/// <param name="xnQueryField"></param>    
		/// 例如：name:Name^7 AND Age^2 ,就是这样的结构，每个field放在一对括号里，而且括号里只有那个field的一个元素，类似这样: ( name:Name^7 )
		/// <returns></returns>
		private static string GetQueryClauseWithoutChild(XmlNode xnQueryField, IDbParametersBuilder paramBuilder, ref int index)
		{
			// Renders one leaf condition. The in, notin and empty-value is paths write literal
			// text and leave index alone. Every other path registers exactly one parameter named
			// param_<index> and then advances index by one. Operator is compared through
			// StringProecss.IsSame after Trim.
			StringBuilder result = new StringBuilder();
			// The cast requires an element node; GetAttribute returns an empty string for an
			// absent attribute, so missing attributes reach the checks below as "".
			XmlElement xmlQueryField = (XmlElement)xnQueryField;
			string strField = xmlQueryField.GetAttribute("Name");			// 	查询字段
			string strType = xmlQueryField.GetAttribute("Type");				//	查询信息类型，可以是字符串整数(Int32)、长整数(Int64)、时间(DateTime)等等，
			string strValue = xmlQueryField.GetAttribute("Value");			//	查询值
			string strOperator = xmlQueryField.GetAttribute("Operator");		//	查询方式

                #region 增加In条件的运算

                if (AlveLix.StringProecss.IsSame(strOperator.Trim().ToString(), "in", true))
                {
                    // in and notin hand the raw Value text to the dialect, which builds the whole
                    // list clause; no parameter is created.
                    result.Append(" ").Append(dbDialect.InClause(strField, strValue)).Append(" ");
                }
                else if (AlveLix.StringProecss.IsSame(strOperator.Trim().ToString(), "notin", true))
                {
                    result.Append(" ").Append(dbDialect.NotInClause(strField, strValue)).Append(" ");
                }
                else if (AlveLix.StringProecss.IsSame(strOperator.Trim().ToString(), "is", true) && strValue.Length == 0)
                {
                    // is with an empty Value becomes, for example, " Card.Memo is null ", with the
                    // operator text kept exactly as written.
                    result.Append(" " + strField + " " + strOperator + " null ");
                }
                else
                {
                    // Quotes are doubled here, before any branch, so every later path receives the
                    // doubled text: the date and time renderers, the parameter value and the
                    // function-call literals.
                    strValue = strValue.Replace("'", "''");

                    // Type must name a PanCardFieldType member, matched ignoring case; an empty or
                    // unknown Type makes Enum.Parse throw ArgumentException.
                    PanCardFieldType ParaType = (PanCardFieldType)Enum.Parse(typeof(PanCardFieldType),strType,true);

                    if (ParaType == PanCardFieldType.Date)
                    {
                        // Date and Time conditions are rendered entirely by the dialect from
                        // field, operator and value; no parameter is added and index does not
                        // move.
                        result.Append(" ").Append(dbDialect.Date2String(strField,strOperator,strValue)).Append(" ");
                    }
                    else if(ParaType == PanCardFieldType.Time)
                    {
                        result.Append(" ").Append(dbDialect.Time2String(strField, strOperator, strValue)).Append(" ");
                    }
                    else
                    {
                        // Writes text such as " Card.ID = :param_3" when NamedPrefix is ":" and
                        // index is 3; the parameter created next must carry the same name,
                        // param_3.
                        result.Append(" ").Append(strField).Append(" ").Append(strOperator).Append(" ").Append(dbDialect.NamedPrefix + "param_").Append(index);

                        switch (ParaType)
                        {
                            // BelongsTo and Integer are both bound as Int64; Int64.Parse throws on
                            // empty or non-numeric text.
                            case PanCardFieldType.BelongsTo:
                                paramBuilder.Create().
                                Name("param_" + index.ToString()).
                                Type(DbType.Int64).
                                Value(Int64.Parse(strValue));
                                break;

                            case PanCardFieldType.Integer:
                                paramBuilder.Create().
                                Name("param_" + index.ToString()).
                                Type(DbType.Int64).
                                Value(Int64.Parse(strValue));
                                break;

                            // Real and Double share one double parameter, parsed under the current
                            // culture.
                            case PanCardFieldType.Real:
                            case PanCardFieldType.Double:
                                paramBuilder.Create().
                                Name("param_" + index.ToString()).
                                Type(DbType.Double).
                                Value(double.Parse(strValue));
                                break;

                            // In this overload an empty Decimal value throws from decimal.Parse;
                            // the QueryFieldData overload substitutes "0" instead.
                            case PanCardFieldType.Decimal:
                                paramBuilder.Create().
                                Name("param_" + index.ToString()).
                                Type(DbType.Decimal).
                                Value(decimal.Parse(strValue));
                                break;
                            // Every other type, String included, is bound as a string parameter
                            // holding the quote-doubled value.
                            default:
                                paramBuilder.Create().
                                Name("param_" + index.ToString()).
                                Type(DbType.String).
                                Value(strValue);
                                break;
                        }

                        // For like on D_User.Name, the placeholder text is rewritten into an OR of
                        // the original like and a like on the function named in sFun applied to
                        // the column. That pattern is the upper-cased value with every % removed
                        // plus a trailing %, so "%ab%" gives 'AB%'.
                        if (strField == "D_User.Name" && strOperator == "like")
                        {
                            string sFun = "dbo.fun_getPYShort";
                            // The Oracle branch differs only in the function name and in searching
                            // for ":param_" instead of "@param_". The search text has to equal
                            // what was appended above, so the rewrite happens only when
                            // NamedPrefix matches the branch taken.
                            if (dbDialect.ServiceDBType == PanDataBaseType.Oracle)
                            {
                                sFun = "fun_getpyshort";
                                result.Replace("D_User.Name like :param_" + index.ToString(), "(D_User.Name like :param_" + index.ToString() + " or " + sFun + "(D_User.Name) like '" + strValue.ToUpper().Replace("%", "") + "%')");
                            }
                            else
                            {
                                result.Replace("D_User.Name like @param_" + index.ToString(), "(D_User.Name like @param_" + index.ToString() + " or " + sFun + "(D_User.Name) like '" + strValue.ToUpper().Replace("%", "") + "%')");
                            }

                        }

                        //根据关键字搜索
                        if (strOperator == "pylike")
                        {
                            // pylike is rewritten: "field pylike :param_n" becomes "(field like
                            // :param_n or fn(field) like '%VALUE%')". The parameter still serves
                            // the plain like, and the function match is a contains-match on the
                            // upper-cased value with % removed.
                            string sFun="dbo.fun_getPYShort";
                            if (dbDialect.ServiceDBType == PanDataBaseType.Oracle)
                            {
                                sFun = "fun_getpyshort";
                                result.Replace(strField + " pylike :param_" + index.ToString(), "(" + strField + " like :param_" + index.ToString() + " or " + sFun + "(" + strField + ") like '%" + strValue.ToUpper().Replace("%", "") + "%')");
                            }
                            else
                            {
                                result.Replace(strField + " pylike @param_" + index.ToString(), "(" + strField + " like @param_" + index.ToString() + " or " + sFun + "(" + strField + ") like '%" + strValue.ToUpper().Replace("%", "") + "%')");
                            }
                        }
                        // Advanced only on the parameter path and after every use of the current
                        // index, so the next leaf gets a fresh name.
                        index++;
                    }

                }
                #endregion    
            
            return result.ToString();
		}

		/// <summary>
		/// 方法是将结构化的查询条件怎样解析成sql语句
		/// 例如:name:Name^7 AND Age^2 
		/// </summary>
		/// <param name="QueryField"></param>    
		/// 例如：name:Name^7 AND Age^2 ,就是这样的结构，每个field放在一对括号里，而且括号里只有那个field的一个元素，类似这样: ( name:Name^7 )
		/// <returns></returns>
		private static string GetQueryClauseWithoutChild(QueryFieldData QueryField, IDbParametersBuilder paramBuilder, ref int index)
		{
			// Same rendering as the XML overload, reading the four parts from QueryFieldData
			// properties; Operator must be non-null because Trim is called on it.
			StringBuilder result = new StringBuilder();
			string strField = QueryField.Name;			// 	查询字段
			string strType = QueryField.Type;				//	查询信息类型，可以是字符串整数(Int32)、长整数(Int64)、时间(DateTime)等等，
			string strValue = QueryField.Value;			//	查询值
			string strOperator = QueryField.Operator;		//	查询方式

                #region 增加In条件的运算

                if (AlveLix.StringProecss.IsSame(strOperator.Trim().ToString(), "in", true))
                {
                    result.Append(" ").Append(dbDialect.InClause(strField, strValue)).Append(" ");
                }
                else if (AlveLix.StringProecss.IsSame(strOperator.Trim().ToString(), "notin", true))
                {
                    result.Append(" ").Append(dbDialect.NotInClause(strField, strValue)).Append(" ");
                }
                else if (AlveLix.StringProecss.IsSame(strOperator.Trim().ToString(), "is", true) && strValue.Length == 0)
                {
                    result.Append(" " + strField + " " + strOperator + " null ");
                }
                else
                {
                    //过滤掉前端漏掉的空格
                    if (String.IsNullOrWhiteSpace(strValue))
                    {

                        // A null or whitespace-only value is reduced to "" before quoting, so the
                        // Replace below never meets null. A blank Decimal then becomes 0, while
                        // blank Integer, BelongsTo or Double values still throw on parse.
                        strValue = "";
                    }
                    strValue = strValue.Replace("'", "''");

                    PanCardFieldType ParaType = (PanCardFieldType)Enum.Parse(typeof(PanCardFieldType), strType, true);

                    if (ParaType == PanCardFieldType.Date)
                    {
                        result.Append(" ").Append(dbDialect.Date2String(strField, strOperator, strValue)).Append(" ");
                    }
                    else if (ParaType == PanCardFieldType.Time)
                    {
                        result.Append(" ").Append(dbDialect.Time2String(strField, strOperator, strValue)).Append(" ");
                    }
                    else
                    {
                        result.Append(" ").Append(strField).Append(" ").Append(strOperator).Append(" ").Append(dbDialect.NamedPrefix + "param_").Append(index);

                        switch (ParaType)
                        {
                            case PanCardFieldType.BelongsTo:
                                paramBuilder.Create().
                                Name("param_" + index.ToString()).
                                Type(DbType.Int64).
                                Value(Int64.Parse(strValue));
                                break;

                            case PanCardFieldType.Integer:
                                paramBuilder.Create().
                                Name("param_" + index.ToString()).
                                Type(DbType.Int64).
                                Value(Int64.Parse(strValue));
                                break;

                            case PanCardFieldType.Real:
                            case PanCardFieldType.Double:
                                paramBuilder.Create().
                                Name("param_" + index.ToString()).
                                Type(DbType.Double).
                                Value(double.Parse(strValue));
                                break;

                            // Empty text is parsed as "0", so a blank decimal filter compares
                            // against zero.
                            case PanCardFieldType.Decimal:
                                paramBuilder.Create().
                                Name("param_" + index.ToString()).
                                Type(DbType.Decimal).
                                Value(decimal.Parse(strValue==""?"0":strValue));
                                break;
                            default:
                                paramBuilder.Create().
                                Name("param_" + index.ToString()).
                                Type(DbType.String).
                                Value(strValue);
                                break;
                        }

                        // Same D_User.Name like rewrite as in the XML overload, keyed on the
                        // dialect's database type and prefix.
                        if (strField == "D_User.Name" && strOperator == "like")
                        {
                            string sFun = "dbo.fun_getPYShort";
                            if (dbDialect.ServiceDBType == PanDataBaseType.Oracle)
                            {
                                sFun = "fun_getpyshort";
                                result.Replace("D_User.Name like :param_" + index.ToString(), "(D_User.Name like :param_" + index.ToString() + " or " + sFun + "(D_User.Name) like '" + strValue.ToUpper().Replace("%", "") + "%')");
                            }
                            else
                            {
                                result.Replace("D_User.Name like @param_" + index.ToString(), "(D_User.Name like @param_" + index.ToString() + " or " + sFun + "(D_User.Name) like '" + strValue.ToUpper().Replace("%", "") + "%')");
                            }
                        }

                        //根据关键字搜索
                        if (strOperator == "pylike")
                        {
                            // Same pylike rewrite as in the XML overload; the parameter keeps the
                            // plain like and the function call gets a contains pattern.
                            string sFun = "dbo.fun_getPYShort";
                            if (dbDialect.ServiceDBType == PanDataBaseType.Oracle)
                            {
                                sFun = "fun_getpyshort";
                                result.Replace(strField + " pylike :param_" + index.ToString(), "(" + strField + " like :param_" + index.ToString() + " or " + sFun + "(" + strField + ") like '%" + strValue.ToUpper().Replace("%", "") + "%')");
                            }
                            else
                            {
                                result.Replace(strField + " pylike @param_" + index.ToString(), "(" + strField + " like @param_" + index.ToString() + " or " + sFun + "(" + strField + ") like '%" + strValue.ToUpper().Replace("%", "") + "%')");
                            }
                        }
                        // Moves to the next parameter name only after this leaf has used the
                        // current one.
                        index++;
                    }

                }
                #endregion    

            return result.ToString();
		}

        /// <summary>
        /// Builds one condition from a typed value for a named card field, with no parameter
        /// builder involved. The field's declared type picks the dialect renderer and GetTrueDBName
        /// supplies the column text. value must already hold the matching CLR type: string for
        /// String and for in, decimal for every numeric type (a boxed long or double fails the
        /// unbox cast), bool for Boolean and DateTime for Date and Time. A type outside these cases
        /// yields an empty string.
        /// </summary>
        public static string GetQueryClauseWithoutChild(PanCard card, PanSelect panSelect, string fieldName, object value, string op)
        {
            // If GetFieldByName returns null, reading Type throws.
            PanCardFieldType type = card.GetFieldByName(fieldName).Type;
            string name = panSelect.GetTrueDBName(fieldName);
            StringBuilder sb = new StringBuilder();

            if (AlveLix.StringProecss.IsSame(op.Trim().ToString(), "in", true))
            {
                sb.Append(" ").Append(dbDialect.InClause(name, (string)value)).Append(" ");
            }
            else
            {
                switch (type)
                {
                    case PanCardFieldType.String:
                        // Quotes are doubled only on the String path; in passes its list text to
                        // the dialect unchanged.
                        value = ((string)value).Replace("'", "''");
                        sb.Append(" ").Append(dbDialect.String2String(name, op, (string)value)).Append(" ");
                        break;
                    case PanCardFieldType.Integer:
                    case PanCardFieldType.BelongsTo:
                    case PanCardFieldType.Real:
                    case PanCardFieldType.Double:
                    case PanCardFieldType.Decimal:
                        sb.Append(" ").Append(dbDialect.Decimal2String(name, op, (decimal)value)).Append(" ");
                        break;
                    case PanCardFieldType.Boolean:
                        sb.Append(" ").Append(dbDialect.Boolean2String(name, op, (Boolean)value)).Append(" ");
                        break;
                    case PanCardFieldType.Date:
                        // Date keeps year, month and day only, and Time adds hours, minutes and
                        // seconds; the "/" in these formats is the current culture's date
                        // separator.
                        string str_Date = (((DateTime)value).ToString("yyyy/MM/dd"));
                        sb.Append(" ").Append(dbDialect.Date2String(name, op, str_Date)).Append(" ");
                        break;
                    case PanCardFieldType.Time:
                        string str_Time = (((DateTime)value).ToString("yyyy/MM/dd HH:mm:ss"));
                        sb.Append(" ").Append(dbDialect.Time2String(name, op, str_Time)).Append(" ");
                        break;
                }
            }


            return sb.ToString();
        }


		/// <summary>
		/// 把形如 #@这样的参数形式替换为 :param_start或者是类似的形式
		/// </summary>
		/// <param name="src"></param>
		/// <param name="start"></param>
		/// <returns></returns>
		public static string replaceParams(StringBuilder src, int start)
		{
			// Replaces each #@KIND@# marker of the six listed kinds in src with prefix + "param_"
			// + number, numbering left to right from start. src is changed in place, and the final
			// text is also returned. The regex is rerun on the updated text after each replacement
			// because the replacement moves later positions, and the Replace overload bounded by
			// match.Index and Length touches only that occurrence. Example: "a=#@SYS@# and
			// b=#@PARAM@#" with start 4 and prefix ":" becomes "a=:param_4 and b=:param_5".
			System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(
			"#@(WINVALUE|SYS|CURRENTID|PARENTVALUE|PREWINVALUE|PARAM)@#");
			System.Text.RegularExpressions.Match match = reg.Match(src.ToString());
			while (match.Success)
			{
				src.Replace(match.Value, dbDialect.NamedPrefix + "param_" + start, match.Index, match.Length);
				match = reg.Match(src.ToString());
				start++;
			}
			return src.ToString();
		}

		/// <summary>
		/// 设置数据库方言
		/// </summary>
		/// <param name="idbDialect"></param>
		public static void setDbDialect(IDbDialect idbDialect)
		{
			// Shared by all static methods and by ReadValueSetParameter objects built later; it
			// must be set first, as the methods dereference dbDialect without a null check.
			ParamUtil.dbDialect = idbDialect;
		}

		public static void setDbProvider(IDbProvider idbProvider)
		{
			// Used by every parameter set or builder created after this call.
			dbProvider = idbProvider;

		}

		/// <summary>
		/// 这个函数会将panparam的值转换为数据库专用的sql查询参数,使用的格式是 :param_index 或者 ?param_index
		/// </summary>
		/// <param name="panParams"></param>
		/// <param name="paramBuilder"></param>
		public static void setParams(SelvaNo.Base.PanExpressionParam[] panParams, 
			Dictionary<string, string> paramId2Value, 
			IDbParametersBuilder paramBuilder)
		{
			// Adds one parameter per PanExpressionParam in array order, named param_<n>, with n
			// starting at the builder's current count. These names match the placeholders from
			// replaceParams only when both start from the same count and the markers in the filter
			// text appear in the same order as panParams. Each param.ID must be a key in
			// paramId2Value or the indexer throws KeyNotFoundException, and parse failures
			// propagate.
			int index = paramBuilder.GetParameters().Count;
			foreach (SelvaNo.Base.PanExpressionParam param in panParams)
			{
				string value = paramId2Value[param.ID];
                switch (param.ValueType)
                {
                    case PanCardFieldType.BelongsTo:
                        paramBuilder.Create().
                           Name("param_" + index.ToString()).
                           Type(DbType.Int64).Value(Int64.Parse(value));
                   break;
                    case PanCardFieldType.Integer:
                        paramBuilder.Create().
                           Name("param_" + index.ToString()).
                           Type(DbType.Int64).Value(Int64.Parse(value));
                   break;
                    case PanCardFieldType.Real:
                    case PanCardFieldType.Double:
                      paramBuilder.Create().
                           Name("param_" + index.ToString()).
                           Type(DbType.Double).Value(Double.Parse(value));
                   break;
                    case PanCardFieldType.Decimal:
                      paramBuilder.Create().
                           Name("param_" + index.ToString()).
                           Type(DbType.Decimal).Value(Decimal.Parse(value));
                   break;
                    // Date is bound as DbType.Date and Time as DbType.DateTime; both use
                    // DateTime.Parse under the current culture.
                    case PanCardFieldType.Date:
                      paramBuilder.Create().
                           Name("param_" + index.ToString()).
                           Type(DbType.Date).Value(DateTime.Parse(value));
                   break;
                    case PanCardFieldType.Time:
                      paramBuilder.Create().
                           Name("param_" + index.ToString()).
                           Type(DbType.DateTime).Value(DateTime.Parse(value));
                   break;
                    //string
                    default:
                      paramBuilder.Create().
                           Name("param_" + index.ToString()).
                           Type(DbType.String).Value(value);
                   break;
                }
				
				index++;
			}

		}

        /// <param name="QueryFieldList"></param>
        /// <param name="paramBuilder"></param>
        /// <param name="sbWhere"></param>
        public static void setQueryWhereAndParams(List<AlveLix.QueryFieldData> QueryFieldList, IDbParametersBuilder paramBuilder, StringBuilder sbWhere)
        {
            // A where text shorter than five characters counts as having no where clause yet, so "
            // where 1=1 " is added and every condition can start with And. Each top-level item
            // then appends " And ( ... )", continuing numbering from the builder's count so
            // earlier filter parameters keep their names.
            if (sbWhere.Length < 5)
            {
                sbWhere.Append(" where 1=1  ");
            }
            int index = paramBuilder.GetParameters().Count;

            foreach (QueryFieldData QueyClauseNode in QueryFieldList)
            {
                // A null ClauseType makes the top-level item a single leaf condition.
                string clasueType = "";
                if (QueyClauseNode.ClauseType != null)
                {
                    clasueType = QueyClauseNode.ClauseType;
                }
                sbWhere.Append(" And " + GetQueryChildClause(QueyClauseNode, paramBuilder, ref index,clasueType));
            }
        }
		/// <summary>
		/// 这个函数会设置where中的参数信息
		/// </summary>
		/// <param name="panFilter"></param>
		/// <param name="ParamValue"></param>
		/// <param name="paramBuilder"></param>
		/// <param name="sbWhere"></param>
		public static void setWhereAndParams(SelvaNo.Base.PanFilter panFilter,
										Dictionary<string, string> ParamValue,     
										IDbParametersBuilder paramBuilder, 
										StringBuilder sbWhere)
		{
			// A filter with null or empty Filter text adds nothing, not even its parameters. The
			// order of steps matters: index is read before setParams adds anything, so
			// replaceParams numbers the markers with the same values setParams will assign.
			if (!String.IsNullOrEmpty(panFilter.Filter))
			{
				if(sbWhere.Length < 5)
					sbWhere.Append(" where 1=1 ");
				sbWhere.Append(" and ").Append(panFilter.Filter);
				int index = paramBuilder.GetParameters().Count;
				// Runs on the whole where builder after the filter text is appended; the returned
				// string is not needed because sbWhere is changed in place.
				replaceParams(sbWhere,index);
				SelvaNo.Base.PanExpressionParam[] panParams = panFilter.Params;
				setParams(panParams, ParamValue, paramBuilder);
			}
		}
    }
}
