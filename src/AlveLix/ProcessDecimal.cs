/*
 * Converts between decimal arrays and comma-separated strings, in both directions.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace AlveLix
{
    public static class ProcessDecimal
    {
        /// <summary>
        /// 将一个Decimal的数组转换为以“,”分割的字符串
        /// </summary>
        /// <param name="decimalValues"></param>
        /// <returns></returns>
        public static string ToString(decimal[] decimalValues)
        {
            StringBuilder local = new StringBuilder();
            if (decimalValues != null)
            {
                foreach (decimal temp in decimalValues)
                {
                    // Commas go only between items, so {1.5, 2} gives "1.5,2". A null or empty
                    // array gives "". Each value is formatted with the current culture.
                    local.Append((local.Length > 0 ? "," : "") + temp.ToString());
                }
            }
            return local.ToString();
        }

        /// <summary>
        /// 将以“,”分割的字符串转换为Decimal数组
        /// </summary>
        /// <param name="decimalString"></param>
        public static decimal[] ToDecimalArray(string decimalString)
        {
            List<decimal> list = new List<decimal>();
            // Null or blank input, as judged by StringProecss.IsNullOrBlank, gives an empty array.
            if (!StringProecss.IsNullOrBlank(decimalString))
            {
                // RemoveEmptyEntries drops empty parts, so "1,,2," gives {1, 2}. A part that is
                // not a number, such as "x", makes decimal.Parse throw FormatException.
                string[] stringArray = decimalString.Split(new String[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                if (stringArray != null)
                {
                    foreach (string temp in stringArray)
                    {
                        list.Add(decimal.Parse(temp));
                    }
                }
            }
            return list.ToArray();
        }
    }
}
