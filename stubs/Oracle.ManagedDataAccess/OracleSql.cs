// Stand-in for ODP.NET (Oracle.ManagedDataAccess) over Npgsql: the one place where the Oracle SQL the program sends is
// made runnable on PostgreSQL 15 + orafce (which already gives dual, nvl, decode, to_char, to_date, trunc, add_months
// and Oracle date arithmetic).
using System.Text.RegularExpressions;

namespace Oracle.ManagedDataAccess.Client
{
    internal static class OracleSql
    {
        // rownum paging as 009 OracleDialect.getPageSql writes it
        private static readonly Regex Page = new Regex(
            @"^\s*select \* from \(select tmp_table\.\*,rownum as tmp_rownum from\((.*)\) tmp_table where rownum <=([\d.]+)\) where tmp_rownum >=(-?[\d.]+)\s*$",
            RegexOptions.Singleline | RegexOptions.IgnoreCase);

        // bare sysdate: the database server's local time to the second (orafce's sysdate() is GMT unless configured);
        // varchar2 / nvarchar2 in DDL (Npgsql cannot read orafce's varchar2 columns): varchar;
        // quoted text and comments are left alone
        private static readonly Regex Words = new Regex(
            @"'(?:[^']|'')*'|""[^""]*""|--[^\n]*|/\*.*?\*/|\bsysdate\b(?!\s*\()|\bn?varchar2\b",
            RegexOptions.Singleline | RegexOptions.IgnoreCase);

        // PL/SQL anonymous block (begin … end; / declare … begin … end;): run as a PL/pgSQL DO block
        private static readonly Regex Block = new Regex(@"^\s*(begin|declare)\s.*\bend\s*;\s*$",
            RegexOptions.Singleline | RegexOptions.IgnoreCase);

        public static string Translate(string sql)
        {
            if (string.IsNullOrEmpty(sql)) return sql;
            Match page = Page.Match(sql);
            if (page.Success)
                sql = "select * from (select tmp_table.*,row_number() over () as tmp_rownum from(" + page.Groups[1].Value
                    + ") tmp_table limit " + page.Groups[2].Value + ") tmp_page where tmp_rownum >=" + page.Groups[3].Value;
            sql = Words.Replace(sql, m => Word(m.Value));
            if (Block.IsMatch(sql))
                sql = "do $ora$ " + sql + " $ora$";
            return sql;
        }

        private static string Word(string token)
        {
            switch (char.ToLowerInvariant(token[0]))
            {
                case 's': return "localtimestamp(0)";
                case 'v':
                case 'n': return "varchar";
                default: return token;
            }
        }
    }
}
