// Stand-in for ODP.NET (Oracle.ManagedDataAccess) over Npgsql: the one place where the Oracle SQL the program sends is
// made runnable on PostgreSQL 15 + orafce (which already gives dual, nvl, decode, to_char, to_date, trunc, add_months
// and Oracle date arithmetic).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Oracle.ManagedDataAccess.Client
{
    internal static class OracleSql
    {
        // rownum, which PostgreSQL lacks: "where/and rownum <=|<|= N" → limit N on that select; any other rownum →
        // row_number() over (); an UPDATE … set … rownum (no where) takes rownum from a row_number() list of the table
        private static readonly Regex RowLimit = new Regex(@"(?:\b(where)|\band)\s+rownum\s*(<=|<|=)\s*(\d+(?:\.\d+)?)(\s+and\b)?",
            RegexOptions.IgnoreCase);
        private static readonly Regex RowNum = new Regex(@"(?<![.\w]|\)\s*|\bas\s+)rownum\b(\s*(?:,|from\b))?", RegexOptions.IgnoreCase);
        private static readonly Regex RowUpdate = new Regex(@"^(?![\s\S]*\bwhere\b)\s*update\s+(\w+)\s+set\b[\s\S]*\brownum\b",
            RegexOptions.IgnoreCase);

        // a subquery in FROM/JOIN without alias (PostgreSQL 15 requires one): gets one
        private static readonly Regex SubQuery = new Regex(@"\b(?:from|join)\s*(\()\s*select\b", RegexOptions.IgnoreCase);
        private static readonly Regex Alias = new Regex(
            @"\G\s*(?!(?:where|order|group|having|union|intersect|except|minus|left|right|inner|full|cross|join|on|connect|start|limit)\b)\w",
            RegexOptions.IgnoreCase);

        // hierarchical query over comma-joined tables, "select … from T a, U start with S connect by … prior a.x …" (up to
        // the closing parenthesis or the end): a recursive CTE carrying each table's whole row, prior a.x read from the parent row
        private static readonly Regex ConnectBy = new Regex(
            @"\bselect\s+((?:(?!\bselect\b).)+?)\s+from\s+([\w\s,]+?)\s+start\s+with\s+(.+?)\s+connect\s+by\s+",
            RegexOptions.Singleline | RegexOptions.IgnoreCase);

        // year / month as a column alias without AS ("to_char(d,'yyyy') year,"), which PostgreSQL takes only after AS: AS added
        private static readonly Regex BareAlias = new Regex(
            @"(?<=[\w)]\s+)(?<!\b(?:select|distinct|all|as|by|and|or|not|where|on|when|then|else|having|set|in|is|like|between|into|values)\s+)"
            + @"\b(?:year|month)\b(?=\s*(?:,|\bfrom\b|$))", RegexOptions.IgnoreCase);

        // bare sysdate: the database server's local time to the second (orafce's sysdate() is GMT unless configured);
        // varchar2 / nvarchar2 in DDL (Npgsql cannot read orafce's varchar2 columns): varchar;
        // number(p,s) (CAST(x AS NUMBER(10,2))): numeric(p,s);
        // window, a column name in Oracle (AD_OPERATIONPURVIEW) but reserved in PostgreSQL: "window";
        // a quoted upper-case name ("NUM"), in Oracle the same as the plain name, which PostgreSQL keeps in lower case: lower case;
        // a number run into the next word ("id=1and …", read by Oracle as "1 and"; PostgreSQL 15 refuses it): a space between;
        // quoted text and comments are left alone
        private static readonly Regex Words = new Regex(
            @"'(?:[^']|'')*'|""[^""]*""|--[^\n]*|/\*.*?\*/|\bsysdate\b(?!\s*\()|\bn?varchar2\b|\bnumber(?=\s*\()|\bwindow\b|\b\d+(?:\.\d+)?(?=(?!e\d)[a-z_])",
            RegexOptions.Singleline | RegexOptions.IgnoreCase);

        // DELETE without FROM ("delete T where …"), which Oracle allows and PostgreSQL does not: FROM added
        private static readonly Regex DeleteFrom = new Regex(@"(?:^|;|\bbegin\b)\s*delete\s+(?!from\b)(?=\w)", RegexOptions.IgnoreCase);

        // MERGE INTO T alias … UPDATE SET alias.col = …, the target's alias before the SET columns, which PostgreSQL refuses: dropped
        private static readonly Regex MergeSet = new Regex(@"\bmerge\s+into\s+\w+\s+(?:as\s+)?(\w+)\b.*?\bupdate\s+set\b(.*?)(?=\bwhen\b|\bwhere\b|$)",
            RegexOptions.Singleline | RegexOptions.IgnoreCase);

        // conditional multi-table insert, "insert [all|first] when C then into T (cols) … select …" (up to ';' or the end), which
        // PostgreSQL lacks: the select as a CTE, one insert … select … where C per branch (FIRST: and no earlier branch's C)
        private static readonly Regex InsertWhen = new Regex(
            @"\binsert\s+(?:(?<k>all|first)\s+)?(?:when\s+(?<c>.+?)\s+then\s+into\s+(?<t>\w+(?:\s*\([^)]*\))?)\s*)+(?<s>select\b[^;]*)",
            RegexOptions.Singleline | RegexOptions.IgnoreCase);

        // PL/SQL anonymous block (begin … end; / declare … begin … end;): run as a PL/pgSQL DO block
        private static readonly Regex Block = new Regex(@"^\s*(begin|declare)\s.*\bend\s*;\s*$",
            RegexOptions.Singleline | RegexOptions.IgnoreCase);

        public static string Translate(string sql)
        {
            if (string.IsNullOrEmpty(sql)) return sql;
            Match update = RowUpdate.Match(Mask(sql));
            if (update.Success)
                sql += " from (select ctid as tmp_ctid, row_number() over () as rownum from " + update.Groups[1].Value
                    + ") tmp_rn where " + update.Groups[1].Value + ".ctid = tmp_rn.tmp_ctid";
            else
            {
                sql = Rewrite(sql, RowLimit, (m, mask) => new[] {
                    Tuple.Create(m.Index, m.Length, m.Groups[4].Success ? (m.Groups[1].Success ? "where" : "and") : ""),
                    Tuple.Create(Close(mask, m.Index), 0, " limit " + m.Groups[3].Value + (m.Groups[2].Value == "<" ? "-1" : "")) });
                sql = Rewrite(sql, RowNum, (m, mask) => new[] {
                    Tuple.Create(m.Index, 6, "row_number() over ()" + (m.Groups[1].Success ? " as rownum" : "")) });
            }
            sql = Rewrite(sql, ConnectBy, (m, mask) =>
            {
                int close = Close(mask, m.Index);
                string[] tables = m.Groups[2].Value.Split(',').Select(t => Regex.Match(t, @"\w+\s*$").Value.Trim()).ToArray();
                string rows = string.Join(", ", tables), from = " from " + m.Groups[2].Value + " where ";
                string connect = Regex.Replace(sql.Substring(m.Index + m.Length, close - m.Index - m.Length), @"\bprior\s+(?:(\w+)\.)?", p => "(tmp_cb.c_"
                    + (p.Groups[1].Success ? Array.FindIndex(tables, t => t.Equals(p.Groups[1].Value, StringComparison.OrdinalIgnoreCase)) : 0) + ").",
                    RegexOptions.IgnoreCase);
                return new[] { Tuple.Create(m.Index, close - m.Index, "with recursive tmp_cb(" + string.Join(", ", tables.Select((t, i) => "c_" + i))
                    + ") as (select " + rows + from + sql.Substring(m.Groups[3].Index, m.Groups[3].Length) + " union all select " + rows
                    + " from tmp_cb," + from.Substring(6) + connect + ") select " + sql.Substring(m.Groups[1].Index, m.Groups[1].Length)
                    + " from tmp_cb" + string.Concat(tables.Select((t, i) => ", lateral (select (tmp_cb.c_" + i + ").*) " + t))) };
            });
            sql = Rewrite(sql, SubQuery, (m, mask) =>
            {
                int close = Close(mask, m.Groups[1].Index + 1);
                return close == mask.Length || Alias.IsMatch(mask, close + 1)
                    ? new Tuple<int, int, string>[0] : new[] { Tuple.Create(close + 1, 0, " tmp_sub" + close) };
            });
            sql = Rewrite(sql, MergeSet, (m, mask) => Regex.Matches(m.Groups[2].Value, @"(?:^|,)\s*(" + m.Groups[1].Value + @"\.)(?=\w+\s*=)",
                RegexOptions.IgnoreCase).Cast<Match>().Select(s => Tuple.Create(m.Groups[2].Index + s.Groups[1].Index, s.Groups[1].Length, "")));
            sql = Rewrite(sql, InsertWhen, (m, mask) =>
            {
                Func<Capture, string> text = x => sql.Substring(x.Index, x.Length);
                string[] c = m.Groups["c"].Captures.Cast<Capture>().Select(text).ToArray();
                bool first = m.Groups["k"].Value.ToLowerInvariant() == "first";
                string[] inserts = m.Groups["t"].Captures.Cast<Capture>().Select((t, i) => "insert into " + text(t) + " select * from tmp_ins where "
                    + (first ? string.Concat(c.Take(i).Select(x => "not coalesce(" + x + ", false) and ")) : "") + c[i]).ToArray();
                return new[] { Tuple.Create(m.Index, m.Length, "with tmp_ins as (" + text(m.Groups["s"])
                    + string.Concat(inserts.Take(inserts.Length - 1).Select((x, i) => "), tmp_ins" + i + " as (" + x)) + ") " + inserts.Last()) };
            });
            sql = Rewrite(sql, DeleteFrom, (m, mask) => new[] { Tuple.Create(m.Index + m.Length, 0, "from ") });
            sql = Rewrite(sql, BareAlias, (m, mask) => new[] { Tuple.Create(m.Index, 0, "as ") });
            sql = Words.Replace(sql, m => Word(m.Value));
            if (Block.IsMatch(sql))
                sql = "do $ora$ " + sql + " $ora$";
            return sql;
        }

        // text edits found on the SQL with its quoted text and comments masked, applied from the end
        private static string Rewrite(string sql, Regex find, Func<Match, string, IEnumerable<Tuple<int, int, string>>> edits)
        {
            string mask = Mask(sql);
            foreach (Tuple<int, int, string> e in find.Matches(mask).Cast<Match>().SelectMany(m => edits(m, mask))
                .OrderByDescending(x => x.Item1).ToList())
                sql = sql.Substring(0, e.Item1) + e.Item3 + sql.Substring(e.Item1 + e.Item2);
            return sql;
        }

        private static string Mask(string sql)
        {
            return Words.Replace(sql, m => m.Value[0] == '\'' || m.Value[0] == '"' ? new string('x', m.Length)
                : m.Value[0] == '-' || m.Value[0] == '/' ? new string(' ', m.Length) : m.Value);
        }

        // position of the ')' closing the parenthesis open at i (or the end of the text)
        private static int Close(string mask, int i)
        {
            for (int depth = 0; i < mask.Length; i++)
            {
                if (mask[i] == '(') depth++;
                else if (mask[i] == ')' && depth-- == 0) return i;
            }
            return mask.Length;
        }

        private static string Word(string token)
        {
            switch (char.ToLowerInvariant(token[0]))
            {
                case 's': return "localtimestamp(0)";
                case 'v': return "varchar";
                case 'n': return token.Length == 6 ? "numeric" : "varchar";
                case 'w': return "\"window\"";
                case '"': return Regex.IsMatch(token, "^\"[A-Z][A-Z0-9_$#]*\"$") ? token.ToLowerInvariant() : token;
                default: return char.IsDigit(token[0]) ? token + " " : token;
            }
        }
    }
}
