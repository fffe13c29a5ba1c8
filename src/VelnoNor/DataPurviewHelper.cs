/*
 * Builds SQL WHERE fragments that limit which rows a role may see for a given card, using data
 * purview rows stored per role, card and factor. A static constructor groups every purview factor
 * by its card name into factorMap, and getFactorList reads that map. The checkDataPurview
 * overloads look up a role's purview rows through the two injected DAOs. For each factor they pick
 * a list, multi-list, segment or multi-segment helper that renders a clause beginning with " and
 * ". The RoleList overloads OR the per-role results together, so a row is visible if any role
 * allows it. setAdoDao and setHibernateDao must be called before any checkDataPurview call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using SelvaNo.Base;
using AlveLix;
using VelnoNor.DAL;
using Common.Logging;

namespace VelnoNor
{
    /// <summary>
    /// 数据权限帮助类
    /// </summary>
    public class DataPurviewHelper
    {

        /// <summary>
        /// Written to only by the static constructor, when the factor source returns null.
        /// </summary>
        private static readonly Common.Logging.ILog LOG = Common.Logging.LogManager.GetLogger(typeof(DataPurviewHelper));
        /// <summary>
        /// 操作数据库对象
        /// </summary>
        private static IAdoDao adoDao;
        /// <summary>
        /// Never assigned here, so it stays false unless set elsewhere. When true, a role with no
        /// purview rows gets "" (no restriction) instead of null, and a factor without rows is
        /// skipped instead of aborting the whole result.
        /// </summary>
        private static bool DataCtl;

        /// <summary>
        /// Maps a card name to an ArrayList of PanPurviewFactor for that card, in source order. It
        /// is filled once in the static constructor and only read afterwards.
        /// </summary>
        private static Hashtable factorMap = new Hashtable();
        /// <summary>
        /// Used for the role id lookup and the per-factor AdDataPurview queries. It is read without
        /// a null check, so setHibernateDao must run first.
        /// </summary>
        private static IHibernateDao hibernateDao;
        /// <summary>
        /// Static field initializers run in textual order before the static constructor body, so
        /// this array and factorMap already exist when the grouping loop starts.
        /// </summary>
        private static PanPurviewFactor[] purviewFactors = SelvaNo.PanRoleStructure.GetAllPurviewFactors();

        /// <summary>
        /// Groups the factors by Cards.Name. Factors A1, A2 and B1 on cards A and B give factorMap
        /// {A: [A1, A2], B: [B1]}.
        /// </summary>
        static DataPurviewHelper()
        {
            // With no factors the map stays empty, so getFactorList returns null for every card
            // and the card-only checkDataPurview overloads return "".
            if(purviewFactors == null){
                LOG.Info("PanRoleStructure.GetAllPurviewFactors() return null");
                return ;
            }

            for (int i = 0; i < purviewFactors.Length; i++)
            {
                // The first factor of a card creates its list; later factors of the same card are
                // appended, which keeps their original order.
                if (factorMap.Contains(purviewFactors[i].Cards.Name))
                {
                    (factorMap[purviewFactors[i].Cards.Name] as IList).Add(purviewFactors[i]);
                }
                else
                {
                    IList list = new ArrayList();
                    list.Add(purviewFactors[i]);
                    factorMap.Add(purviewFactors[i].Cards.Name, list);
                }
            }
        }

        /// <summary>
        /// Doubles single quotes so a value stays inside a quoted SQL literal: O'Neil becomes
        /// O''Neil. Null passes through as null.
        /// </summary>
        private static string escapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Returns "" when the role is unrestricted for this card and null when the role should see
        /// nothing. Otherwise it returns a chain of " and ..." clauses, one per factor that has
        /// rows, all prefixed with tableAlias.
        /// </summary>
        public static string checkDataPurview(string role, string card, string tableAlias)
        {
            IList factorList = getFactorList(card);
            // A card with no configured factors needs no restriction, so no database query is
            // made.
            if (factorList == null || factorList.Count <= 0)
            {
                return "";
            }
            // Counts purview rows for this card on the enabled role with this code. This decides
            // whether the role is configured for the card at all.
            object obj2 = adoDao.selectScalar("select count(*) from   AD_DATAPURVIEW da,ROLESTREE ro where da.ROLEID_XID=ro.ROLEID and ro.ROLEENABLE='Y' and da.CARD='" + escapeSqlValue(card) + "' and ro.ROLECODE='" + escapeSqlValue(role) + "'");
            // A null, DBNull or zero count means the role has no rows for the card. With DataCtl
            // false this yields null, which the RoleList overloads turn into a 1=0 term.
            if ((obj2 == null) || ((obj2 == DBNull.Value) || (int.Parse(obj2.ToString()) == 0)))
            {
                if (DataCtl)
                {
                    return "";
                }
                return null;
            }
            // The enabled role's RoleId is parsed as decimal because it is the ROLEID value bound
            // in the per-factor query below.
            decimal num = decimal.Parse(hibernateDao.get("select r.RoleId from PanSchema.DomainObject.ROLESTREE r where r.RoleEnable='Y' and r.RoleCode='" + escapeSqlValue(role) + "'").ToString());
            StringBuilder builder = new StringBuilder();
            foreach (PanPurviewFactor factor in factorList)
            {
                // Qualifies the factor's column with the caller's alias, e.g. alias t and column
                // DEPT give t.DEPT.
                string field = tableAlias + "." + factor.CardField.Name;
                VelnoNor.Core.AdDataPurview entityDataPurview = new VelnoNor.Core.AdDataPurview();
                entityDataPurview.CARD = card;
                entityDataPurview.ROLEID = num;
                entityDataPurview.FACTOR = factor.Name;
                // Fetches every purview row for this card, role and factor, with parameters bound
                // from the entity's properties.
                IList list2 = hibernateDao.select("select t from PanSchema.Core.AdDataPurview t where  t.CARD=:CARD and t.ROLEID=:ROLEID and t.FACTOR=:FACTOR", entityDataPurview);
                // One factor with no rows discards any clauses already built and returns null for
                // the whole role, unless DataCtl is set.
                if (!DataCtl && (list2.Count <= 0))
                {
                    return null;
                }
                else if (list2.Count > 0)
                {
                    // The first row's FEATURE chooses the clause form and its TYPE chooses
                    // quoting. FEATURE is compared with Equals, so it must not be null.
                    VelnoNor.Core.AdDataPurview purview = (VelnoNor.Core.AdDataPurview)list2[0];
                    string str3 = purview.FEATURE;
                    string str4 = purview.TYPE;
                    string strB = purview.VALUE;
                    string str6 = purview.MAXVALUE;
                    string str7 = purview.MINVALUE;
                    // Null bounds become "" so the segment helper treats them as open-ended.
                    if (str6 == null)
                    {
                        str6 = "";
                    }
                    if (str7 == null)
                    {
                        str7 = "";
                    }
                    // Case-insensitive dispatch on FEATURE. A FEATURE matching none of the four
                    // names adds nothing for this factor.
                    if (str3.Equals("List", StringComparison.CurrentCultureIgnoreCase))
                    {
                        builder.Append(getTypeDepSqlOfList(field, strB, str4));
                    }
                    else if (str3.Equals("MultipleList", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // MultipleList uses the VALUE of every row, while List above uses only the
                        // first row's VALUE.
                        IList valueList = new ArrayList(list2.Count);
                        for (int i = 0; i < list2.Count; i++)
                        {
                            valueList.Add(((VelnoNor.Core.AdDataPurview)list2[i]).VALUE);
                        }
                        builder.Append(getTypeDepSqlOfMultiList(field, valueList, str4));
                    }
                    else if (str3.Equals("Segment", StringComparison.CurrentCultureIgnoreCase))
                    {
                        builder.Append(getTypeDepSqlOfSegment(field, str6, str7, str4));
                    }
                    else if (str3.Equals("MultipleSegment", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Collects one max/min pair per row, with nulls turned into "", so the two
                        // lists stay index-aligned for the helper.
                        IList maxList = new ArrayList(list2.Count);
                        IList minList = new ArrayList(list2.Count);
                        for (int j = 0; j < list2.Count; j++)
                        {
                            purview = (VelnoNor.Core.AdDataPurview)list2[j];
                            str6 = purview.MAXVALUE;
                            str7 = purview.MINVALUE;
                            if (str6 == null)
                            {
                                str6 = "";
                            }
                            if (str7 == null)
                            {
                                str7 = "";
                            }
                            maxList.Add(str6);
                            minList.Add(str7);
                        }
                        builder.Append(getTypeDepSqlOfMultiSegment(field, maxList, minList, str4));
                    }
                }
            }
            // Clauses are concatenated, so every factor condition must hold. Two factors can give
            // " and (t.DEPT='A') and (t.AMT<=100) ".
            return builder.ToString();
        }

        /// <summary>
        /// Combines the per-role results with OR: a non-empty clause contributes its conditions,
        /// null contributes 1=0, and "" contributes 1=1. An empty roleList yields "".
        /// </summary>
        public static string checkDataPurview(RoleList roleList, string card, string tableAlias)
        {
            StringBuilder builder = new StringBuilder();
            foreach (RoleClass class2 in roleList)
            {
                string str = checkDataPurview(class2.RoleCode, card, tableAlias);
                if (str != null && str.Trim().Length > 0)
                {
                    // Substring(5) drops the leading " and " of the per-role string. " and
                    // (t.D='A') and (t.E=2)" becomes "(t.D='A') and (t.E=2)", and SQL's
                    // AND-over-OR precedence keeps each role's conditions grouped.
                    builder.Append(((builder.Length != 0) ? " or " : "") + str.Substring(5, str.Length - 5));
                }
                else if (str == null)
                {
                    // Roles A (null) and B ("") together give " and ( 1 = 0  or 1=1)", so B's
                    // unrestricted access wins.
                    builder.Append((builder.Length == 0) ? " 1 = 0 " : " or 1=0");
                }
                else
                {
                    // A whitespace-only result also lands here, because Trim leaves it empty.
                    builder.Append((builder.Length == 0) ? " 1 = 1 " : " or 1=1");
                }
            }
            // Wrapping in parentheses keeps the OR chain from binding to conditions the caller
            // placed before it.
            if (builder.Length != 0)
            {
                return (" and (" + builder.ToString() + ")");
            }
            return "";
        }

        /// <summary>
        /// Restricts the check to factors whose "cardName.fieldName" is in fields. A card with no
        /// factors, or with none matching, gives "" without touching the database.
        /// </summary>
        public static string checkDataPurview(String role, String card, String tableAlias, List<string> fields){
           IList factorList = getFactorList(card);
            IList list2 = new List<PanPurviewFactor>();
           if(factorList != null && factorList.Count >0){
              foreach(PanPurviewFactor factor in factorList){
                 // Entries in fields must use the exact form Cards.Name + "." + CardField.Name,
                 // e.g. "ORDERS.DEPT"; List.Contains compares them ordinally.
                 if(fields.Contains(factor.Cards.Name + "." + factor.CardField.Name)){
                     list2.Add(factor); 
                 }
              }
              // Only when at least one factor matched does the lookup below run the role queries.
              if (list2.Count != 0)
              {
                  return checkDataPurview(role, card, tableAlias, list2);
              }
           }
                   
           return ""; 
        }
        /// <summary>
        /// Same logic as the card-only overload, but the caller supplies the factors. The count and
        /// role id queries still run first, so an empty factorList yields "" or, for an
        /// unconfigured role, null.
        /// </summary>
        public static string checkDataPurview(string role, string card, string tableAlias, IList factorList)
        {
            object obj2 = adoDao.selectScalar("select count(*) from   AD_DATAPURVIEW da,ROLESTREE ro where da.ROLEID_XID=ro.ROLEID and ro.ROLEENABLE='Y' and da.CARD='" + escapeSqlValue(card) + "' and ro.ROLECODE='" + escapeSqlValue(role) + "'");
            if ((obj2 == null) || ((obj2 == DBNull.Value) || (int.Parse(obj2.ToString()) == 0)))
            {
                if (DataCtl)
                {
                    return "";
                }
                return null;
            }
            decimal num = decimal.Parse(hibernateDao.get("select r.RoleId from PanSchema.DomainObject.ROLESTREE r where r.RoleEnable='Y' and r.RoleCode='" + escapeSqlValue(role) + "'").ToString());
            StringBuilder builder = new StringBuilder();
            // Each factor's column is qualified with tableAlias exactly as in the card-only
            // overload.
            foreach (PanPurviewFactor factor in factorList)
            {
                string field = tableAlias + "." + factor.CardField.Name;
                VelnoNor.Core.AdDataPurview entityDataPurview = new VelnoNor.Core.AdDataPurview();
                entityDataPurview.CARD = card;
                entityDataPurview.ROLEID = num;
                entityDataPurview.FACTOR = factor.Name;
                IList list2 = hibernateDao.select("select t from PanSchema.Core.AdDataPurview t where  t.CARD=:CARD and t.ROLEID=:ROLEID and t.FACTOR=:FACTOR", entityDataPurview);
                if (!DataCtl && (list2.Count <= 0))
                {
                    return null;
                }
                else if (list2.Count > 0)
                {
                    VelnoNor.Core.AdDataPurview purview = (VelnoNor.Core.AdDataPurview)list2[0];
                    string str3 = purview.FEATURE;
                    string str4 = purview.TYPE;
                    string strB = purview.VALUE;
                    string str6 = purview.MAXVALUE;
                    string str7 = purview.MINVALUE;
                    if (str6 == null)
                    {
                        str6 = "";
                    }
                    if (str7 == null)
                    {
                        str7 = "";
                    }
                    if (str3.Equals("List", StringComparison.CurrentCultureIgnoreCase))
                    {
                        builder.Append(getTypeDepSqlOfList(field, strB, str4));
                    }
                    else if (str3.Equals("MultipleList", StringComparison.CurrentCultureIgnoreCase))
                    {
                        IList valueList = new ArrayList(list2.Count);
                        for (int i = 0; i < list2.Count; i++)
                        {
                            valueList.Add(((VelnoNor.Core.AdDataPurview)list2[i]).VALUE);
                        }
                        builder.Append(getTypeDepSqlOfMultiList(field, valueList, str4));
                    }
                    else if (str3.Equals("Segment", StringComparison.CurrentCultureIgnoreCase))
                    {
                        builder.Append(getTypeDepSqlOfSegment(field, str6, str7, str4));
                    }
                    else if (str3.Equals("MultipleSegment", StringComparison.CurrentCultureIgnoreCase))
                    {
                        IList maxList = new ArrayList(list2.Count);
                        IList minList = new ArrayList(list2.Count);
                        for (int j = 0; j < list2.Count; j++)
                        {
                            purview = (VelnoNor.Core.AdDataPurview)list2[j];
                            str6 = purview.MAXVALUE;
                            str7 = purview.MINVALUE;
                            if (str6 == null)
                            {
                                str6 = "";
                            }
                            if (str7 == null)
                            {
                                str7 = "";
                            }
                            maxList.Add(str6);
                            minList.Add(str7);
                        }
                        builder.Append(getTypeDepSqlOfMultiSegment(field, maxList, minList, str4));
                    }
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Same OR aggregation as the RoleList overload above, with each role checked against only
        /// the factors named in fields.
        /// </summary>
        public static string checkDataPurview(RoleList roleList, string card, string tableAlias, List<string> fields)
        {
            StringBuilder builder = new StringBuilder();
            foreach (RoleClass class2 in roleList)
            {
                string str = checkDataPurview(class2.RoleCode, card, tableAlias, fields);
                if (str != null && str.Trim().Length > 0)
                {
                    builder.Append(((builder.Length != 0) ? " or " : "") + str.Substring(5, str.Length - 5));
                }
                else if (str == null)
                {
                    builder.Append((builder.Length == 0) ? " 1 = 0 " : " or 1=0");
                }
                else
                {
                    builder.Append((builder.Length == 0) ? " 1 = 1 " : " or 1=1");
                }
            }
            if (builder.Length != 0)
            {
                return (" and (" + builder.ToString() + ")");
            }
            return "";
        }

        /// <summary>
        /// Same OR aggregation, with the caller's factorList applied to every role.
        /// </summary>
        public static string checkDataPurview(RoleList roleList, string card, string tableAlias, IList factorList)
        {

            StringBuilder builder = new StringBuilder();
            foreach (RoleClass class2 in roleList)
            {
                string str = checkDataPurview(class2.RoleCode, card, tableAlias, factorList);
                if (str != null && str.Trim().Length > 0)
                {
                    builder.Append(((builder.Length != 0) ? " or " : "") + str.Substring(5, str.Length - 5));
                }
                else if (str == null)
                {
                    builder.Append((builder.Length == 0) ? " 1 = 0 " : " or 1=0");
                }
                else
                {
                    builder.Append((builder.Length == 0) ? " 1 = 1 " : " or 1=1");
                }
            }
            if (builder.Length != 0)
            {
                return (" and (" + builder.ToString() + ")");
            }
            return "";
        }

        /// <summary>
        /// Returns the shared list stored in factorMap, not a copy, so a caller that changes it
        /// changes what later checks see. An unknown card gives null.
        /// </summary>
        public static IList getFactorList(string card)
        {
            if (factorMap.ContainsKey(card))
            {
                return (factorMap[card] as IList);
            }
            return null;
        }

        /// <summary>
        /// Renders an equality for a single value. Size and Integer values go in unquoted; String
        /// and any other type are escaped and quoted, e.g. t.DEPT and O'Neil give " and
        /// (t.DEPT='O''Neil')".
        /// </summary>
        private static string getTypeDepSqlOfList(string field, string value, string type)
        {
            if (!type.Equals("String", StringComparison.CurrentCultureIgnoreCase))
            {
                if (type.Equals("Size", StringComparison.CurrentCultureIgnoreCase))
                {
                    return (" and (" + field + "=" + value + ")");
                }
                if (type.Equals("Integer", StringComparison.CurrentCultureIgnoreCase))
                {
                    return (" and (" + field + "=" + value + ")");
                }
            }
            return (" and (" + field + "='" + escapeSqlValue(value) + "')");
        }

        /// <summary>
        /// Renders one clause that matches any of the values. The caller always passes at least one
        /// value.
        /// </summary>
        private static string getTypeDepSqlOfMultiList(string field, IList valueList, string type)
        {
            StringBuilder builder = new StringBuilder();
            // String values become an OR chain of equalities: " and (t.D='a' or t.D='b')".
            if (type.Equals("String", StringComparison.CurrentCultureIgnoreCase))
            {
                builder.Append(" and (");
                for (int i = 0; i < valueList.Count; i++)
                {
                    builder.Append(field + "='").Append(escapeSqlValue(valueList[i].ToString())).Append("'");
                    if (i < (valueList.Count - 1))
                    {
                        builder.Append(" or ");
                    }
                }
                builder.Append(")");
                return builder.ToString();
            }
            // A type other than String, Size or Integer gets a quoted IN list: " and (t.D in
            // ('a','b'))".
            if ((!type.Equals("Size", StringComparison.CurrentCultureIgnoreCase) && !type.Equals("Integer", StringComparison.CurrentCultureIgnoreCase)))
            {
                builder.Append(" and (").Append(field).Append(" in (");
                for (int k = 0; k < valueList.Count; k++)
                {
                    builder.Append("'").Append(escapeSqlValue(valueList[k].ToString())).Append("'");
                    if (k < (valueList.Count - 1))
                    {
                        builder.Append(",");
                    }
                }
                builder.Append("))");
                return builder.ToString();
            }
            // Size and Integer values are written unquoted and unescaped: " and (t.D in (1,2))".
            builder.Append(" and (").Append(field).Append(" in (");
            for (int j = 0; j < valueList.Count; j++)
            {
                builder.Append(valueList[j].ToString());
                if (j < (valueList.Count - 1))
                {
                    builder.Append(",");
                }
            }
            builder.Append("))");
            return builder.ToString();
        }

        /// <summary>
        /// Renders one bracketed term per max/min pair, joined with OR and wrapped in " and ( ... )
        /// ". The three type branches emit the same text, so numeric bounds are quoted here, unlike
        /// in getTypeDepSqlOfSegment.
        /// </summary>
        private static string getTypeDepSqlOfMultiSegment(string field, IList maxList, IList minList, string type)
        {
            string str2;
            string str3;
            StringBuilder builder = new StringBuilder();
            if (type.Equals("String", StringComparison.CurrentCultureIgnoreCase))
            {
                builder.Append(" and (");
                for (int i = 0; i < maxList.Count; i++)
                {
                    str2 = maxList[i].ToString();
                    str3 = minList[i].ToString();
                    // Max {"10",""} with min {"1","5"} on t.S gives " and ((t.S<='10' and
                    // t.S>='1') or  (t.S>='5')) ".
                    if (!str2.Equals(""))
                    {
                        builder.Append("(").Append(field).Append("<='").Append(escapeSqlValue(str2)).Append("'");
                        if (!str3.Equals(""))
                        {
                            builder.Append(" and ").Append(field).Append(">='").Append(escapeSqlValue(str3)).Append("'");
                        }
                        builder.Append(")");
                    }
                    else
                    {
                        if (!str3.Equals(""))
                        {
                            builder.Append(" (").Append(field).Append(">='").Append(escapeSqlValue(str3)).Append("'");
                        }
                        else
                        {
                            // A pair with both bounds empty becomes (1=1), which makes the whole
                            // OR chain true.
                            builder.Append("(1=1");
                        }
                        builder.Append(")");
                    }
                    if (i < (maxList.Count - 1))
                    {
                        builder.Append(" or ");
                    }
                }
                builder.Append(") ");
                return builder.ToString();
            }
            // Size and Integer take the same quoted form as String.
            if (type.Equals("Size", StringComparison.CurrentCultureIgnoreCase) || type.Equals("Integer", StringComparison.CurrentCultureIgnoreCase))
            {
                builder.Append(" and (");
                for (int j = 0; j < maxList.Count; j++)
                {
                    str2 = maxList[j].ToString();
                    str3 = minList[j].ToString();
                    if (!str2.Equals(""))
                    {
                        builder.Append("(").Append(field).Append("<='").Append(escapeSqlValue(str2)).Append("'");
                        if (!str3.Equals(""))
                        {
                            builder.Append(" and ").Append(field).Append(">='").Append(escapeSqlValue(str3)).Append("'");
                        }
                        builder.Append(")");
                    }
                    else
                    {
                        if (!str3.Equals(""))
                        {
                            builder.Append(" (").Append(field).Append(">='").Append(escapeSqlValue(str3)).Append("'");
                        }
                        else
                        {
                            builder.Append("(1=1");
                        }
                        builder.Append(")");
                    }
                    if (j < (maxList.Count - 1))
                    {
                        builder.Append(" or ");
                    }
                }
                builder.Append(") ");
                return builder.ToString();
            }
            // Any other type also takes the quoted form.
            builder.Append(" and (");
            for (int k = 0; k < maxList.Count; k++)
            {
                str2 = maxList[k].ToString();
                str3 = minList[k].ToString();
                if (!str2.Equals(""))
                {
                    builder.Append("(").Append(field).Append("<='").Append(escapeSqlValue(str2)).Append("'");
                    if (!str3.Equals(""))
                    {
                        builder.Append(" and ").Append(field).Append(">='").Append(escapeSqlValue(str3)).Append("'");
                    }
                    builder.Append(")");
                }
                else
                {
                    if (!str3.Equals(""))
                    {
                        builder.Append(" (").Append(field).Append(">='").Append(escapeSqlValue(str3)).Append("'");
                    }
                    else
                    {
                        builder.Append("(1=1");
                    }
                    builder.Append(")");
                }
                if (k < (maxList.Count - 1))
                {
                    builder.Append(" or ");
                }
            }
            builder.Append(") ");
            return builder.ToString();
        }

        /// <summary>
        /// Renders a range check for one max/min pair. Empty bounds drop that side, Integer and
        /// Size go in unquoted, and other types are escaped and quoted.
        /// </summary>
        private static string getTypeDepSqlOfSegment(string field, string max, string min, string type)
        {
            // Both bounds empty gives " and 1=1 ", so the factor does not restrict anything.
            if (string.IsNullOrEmpty(max))
            {
                if (string.IsNullOrEmpty(min))
                {
                    return " and 1=1 ";
                }
                if (type.Equals("String", StringComparison.CurrentCultureIgnoreCase))
                {
                    return (" and " + field + ">='" + escapeSqlValue(min) + "' ");
                }
                if (type.Equals("Integer", StringComparison.CurrentCultureIgnoreCase) || type.Equals("Size", StringComparison.CurrentCultureIgnoreCase))
                {
                    return (" and " + field + ">=" + min + " ");
                }
                return (" and " + field + ">='" + escapeSqlValue(min) + "' ");
            }
            // Only max present: an upper bound alone, e.g. " and t.AMT<=100 " for Integer.
            if (string.IsNullOrEmpty(min))
            {
                if (type.Equals("String", StringComparison.CurrentCultureIgnoreCase))
                {
                    return (" and " + field + "<='" + escapeSqlValue(max) + "' ");
                }
                if (type.Equals("Integer", StringComparison.CurrentCultureIgnoreCase) || type.Equals("Size", StringComparison.CurrentCultureIgnoreCase))
                {
                    return (" and " + field + "<=" + max + " ");
                }
                return (" and " + field + "<='" + escapeSqlValue(max) + "' ");
            }
            // Both present: Integer max 100 and min 10 on t.AMT give " and (t.AMT<=100 and
            // t.AMT>=10) ".
            if (type.Equals("String", StringComparison.CurrentCultureIgnoreCase))
            {
                return (" and (" + field + "<='" + escapeSqlValue(max) + "' and " + field + ">='" + escapeSqlValue(min) + "') ");
            }
            if (type.Equals("Integer", StringComparison.CurrentCultureIgnoreCase) || type.Equals("Size", StringComparison.CurrentCultureIgnoreCase))
            {
                return (" and (" + field + "<=" + max + " and " + field + ">=" + min + ") ");
            }
            return (" and (" + field + "<='" + escapeSqlValue(max) + "' and " + field + ">='" + escapeSqlValue(min) + "') ");
        }

        /// <summary>
        /// Sets the shared DAO for the count queries. Every checkDataPurview call that gets past
        /// the factor check uses it, so it must be set first.
        /// </summary>
        public static void setAdoDao(IAdoDao _adoDao)
        {
            adoDao = _adoDao;
        }

        /// <summary>
        /// Sets the shared DAO for the role id and purview row queries. It is static, so the last
        /// value set applies to all callers.
        /// </summary>
        public static void setHibernateDao(IHibernateDao _hibernateDao)
        {
            hibernateDao = _hibernateDao;
        }
    }
}
