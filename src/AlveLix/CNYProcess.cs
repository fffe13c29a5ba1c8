/*
 * Converts a decimal amount into capitalised Chinese currency wording. The value is rounded to two
 * places and split into an integer digit string and a cent count. The integer digits are written
 * left to right with place units and four-digit section markers, and then the jiao and fen follow.
 */
using System;
using System.Text;

namespace AlveLix
{
    /// <summary>
    /// 人民币金额大写
    /// </summary>
    public static class CNYProcess
    {
        private const string Digits = "零壹贰叁肆伍陆柒捌玖";
        private static readonly string[] Units = { "", "拾", "佰", "仟" };
        private static readonly string[] Sections = { "", "万", "亿", "万亿" };

        /// <summary>
        /// 金额转换为人民币大写，如 1005.3 → 壹仟零伍元叁角
        /// </summary>
        public static string ConvertToCNYUpper(decimal value)
        {
            bool negative = value < 0;
            // Rounds half away from zero, so 2.345 becomes 2.35 and cents stays within 0 to 99.
            value = Math.Round(Math.Abs(value), 2, MidpointRounding.AwayFromZero);
            string integer = Math.Truncate(value).ToString("0");
            int cents = (int)((value - Math.Truncate(value)) * 100);

            StringBuilder sb = new StringBuilder();
            if (integer != "0")
            {
                // A run of zeros is held back and written as one 零 only before a later non-zero
                // digit, so 1005 reads 壹仟零伍.
                bool pendingZero = false;
                int len = integer.Length;
                for (int i = 0; i < len; i++)
                {
                    int d = integer[i] - '0';
                    int pos = len - 1 - i;
                    if (d == 0)
                    {
                        pendingZero = true;
                    }
                    else
                    {
                        if (pendingZero)
                        {
                            sb.Append('零');
                            pendingZero = false;
                        }
                        sb.Append(Digits[d]).Append(Units[pos % 4]);
                    }
                    // A section marker is written only if its group of up to four digits is not
                    // all zero: 100000000 keeps 亿 but gets no 万.
                    if (pos % 4 == 0 && pos > 0)
                    {
                        int start = Math.Max(0, i - 3);
                        if (integer.Substring(start, i - start + 1).Trim('0').Length > 0)
                        {
                            sb.Append(Sections[pos / 4]);
                        }
                    }
                }
                sb.Append('元');
            }

            int jiao = cents / 10, fen = cents % 10;
            if (cents == 0)
            {
                sb.Append(sb.Length == 0 ? "零元整" : "整");
            }
            else
            {
                // With no jiao but some fen after a yuan part, 零 fills the gap: 1.05 gives 壹元零伍分,
                // while 0.05 gives just 伍分.
                if (jiao > 0)
                {
                    sb.Append(Digits[jiao]).Append('角');
                }
                else if (sb.Length > 0)
                {
                    sb.Append('零');
                }
                if (fen > 0)
                {
                    sb.Append(Digits[fen]).Append('分');
                }
            }
            return (negative ? "负" : "") + sb.ToString();
        }

        public static string ToCNYUpper(decimal value)
        {
            return ConvertToCNYUpper(value);
        }
    }
}
