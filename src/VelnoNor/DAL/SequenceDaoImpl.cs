/*
 * Hands out numbers from AD_SEQUENCE rows through AdoTemplate. getNextId reserves a block of ids,
 * and getNextNo issues a formatted serial number for each name, prefix and suffix. Both read
 * CURRENTNEXT with for update and then advance it. The row lock lasts only until the surrounding
 * transaction ends, so each call needs an enclosing transaction, for example one from
 * TransactionDaoImpl, for concurrent callers to get distinct values.
 */
using System;
using System.Data;
using Spring.Data.Core;
using VelnoNor.Core;

namespace VelnoNor.DAL
{
    /// <summary>
    /// 序列表 AD_SEQUENCE：主键(一次取多个)和单据号
    /// </summary>
    public class SequenceDaoImpl : AdoDaoSupport, ISequenceDao
    {
        public decimal getNextId(string name)
        {
            return getNextId(name, 1);
        }

        /// <summary>
        /// 取count个连续主键，返回第一个；没有序列行时从100000000开始
        /// </summary>
        public decimal getNextId(string name, int count)
        {
            // The name is upper-cased and its quotes are doubled for the SQL literal, so "order"
            // and "ORDER" share one row.
            string seqName = name.ToUpper().Replace("'", "''");
            object result = AdoTemplate.ExecuteScalar(CommandType.Text, "select CURRENTNEXT from ad_sequence where name='" + seqName + "' for update");
            if (result == null || result == DBNull.Value)
            {
                AdoTemplate.ExecuteNonQuery(CommandType.Text, "INSERT INTO AD_SEQUENCE(ID,NAME,DESCRIPTION,VFORMAT,INCREMENTNO,STARTNO,CURRENTNEXT) VALUES('"
                    + Guid.NewGuid().ToString() + "','" + seqName + "','id','*********',1,100000000," + (100000000 + count) + ")");
                return 100000000m;
            }
            // The caller owns the block from the value read up to that value plus count minus one.
            // For example, a read of 200 with count 3 reserves 200 to 202 and stores 203.
            AdoTemplate.ExecuteNonQuery(CommandType.Text, "update ad_sequence set currentnext=currentnext+" + count + " where name='" + seqName + "'");
            return Convert.ToDecimal(result);
        }

        /// <summary>
        /// 单据号流水：每个序列(卡片字段的序列ID)按前缀、后缀分别计数，从1开始；返回按VFORMAT('*'为数字位)补零的流水号，
        /// 前缀、后缀由调用者拼接。新计数行沿用该序列行的VFORMAT
        /// </summary>
        public string getNextNo(AdSequence seq)
        {
            string baseName = seq.Name.ToUpper().Replace("'", "''");
            // The counter row is named name+prefix+suffix, while the base row (just the name) only
            // supplies the format. For example, name x with prefix A counts in row XA.
            string seqName = (seq.Name + seq.Prefix + seq.Suffix).ToUpper().Replace("'", "''");
            DataTable dt = AdoTemplate.DataSetCreate(CommandType.Text, "select CURRENTNEXT,VFORMAT,INCREMENTNO from ad_sequence where name='" + seqName + "' for update").Tables[0];
            decimal current = 1;
            string format;
            if (dt.Rows.Count == 0)
            {
                // A missing base row gives an empty format through Convert.ToString, so the number
                // comes back with no padding.
                format = Convert.ToString(AdoTemplate.ExecuteScalar(CommandType.Text, "select VFORMAT from ad_sequence where name='" + baseName + "'"));
                // The new counter row returns 1 now and stores 2 for the next call.
                AdoTemplate.ExecuteNonQuery(CommandType.Text, "INSERT INTO AD_SEQUENCE(ID,NAME,DESCRIPTION,VFORMAT,INCREMENTNO,STARTNO,CURRENTNEXT) VALUES('"
                    + Guid.NewGuid().ToString() + "','" + seqName + "','no','" + format.Replace("'", "''") + "',1,1,2)");
            }
            else
            {
                current = Convert.ToDecimal(dt.Rows[0]["CURRENTNEXT"]);
                format = Convert.ToString(dt.Rows[0]["VFORMAT"]);
                // A null INCREMENTNO counts as 1.
                decimal increment = dt.Rows[0]["INCREMENTNO"] == DBNull.Value ? 1 : Convert.ToDecimal(dt.Rows[0]["INCREMENTNO"]);
                AdoTemplate.ExecuteNonQuery(CommandType.Text, "update ad_sequence set currentnext=currentnext+" + increment + " where name='" + seqName + "'");
            }
            // The "0" format writes the whole number with no decimal places.
            string number = current.ToString("0");
            int digits = format.Length - format.Replace("*", "").Length;
            if (digits > 0)
            {
                // The text before the first '*' and after the last '*' is kept, and the number is
                // zero-padded to the count of stars. For example, format NO-**** with current 7
                // gives NO-0007, and 12345 gives NO-12345 with nothing cut off.
                number = format.Substring(0, format.IndexOf('*')) + number.PadLeft(digits, '0') + format.Substring(format.LastIndexOf('*') + 1);
            }
            return number;
        }
    }
}
