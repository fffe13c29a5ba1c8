/*
 * Writes a date in the capitalised digit form used on bank instruments.
 */
using System;
using System.Text;

namespace AlveLix
{
    /// <summary>
    /// 日期大写（票据写法）
    /// </summary>
    public static class DateConvert
    {
        private const string Digits = "零壹贰叁肆伍陆柒捌玖";

        /// <summary>
        /// 如 2024-01-15 → 贰零贰肆年零壹月壹拾伍日；月为壹至拾、日为壹至拾及贰拾、叁拾时前加“零”
        /// </summary>
        public static string DateToUpper(DateTime date)
        {
            StringBuilder sb = new StringBuilder();
            // The year is spelled digit by digit, so 2024 gives 贰零贰肆 with no place units.
            foreach (char c in date.Year.ToString())
            {
                sb.Append(Digits[c - '0']);
            }
            sb.Append('年');
            sb.Append(date.Month <= 10 ? "零" : "").Append(NumberToUpper(date.Month)).Append('月');
            // Day 15 gets no prefix and becomes 壹拾伍, day 20 becomes 零贰拾, and month 10 becomes 零壹拾.
            sb.Append(date.Day <= 10 || date.Day % 10 == 0 ? "零" : "").Append(NumberToUpper(date.Day)).Append('日');
            return sb.ToString();
        }

        private static string NumberToUpper(int value)
        {
            // Handles 1 to 31: the tens digit, then 拾, then the units digit unless it is zero.
            if (value < 10)
            {
                return Digits[value].ToString();
            }
            return Digits[value / 10] + "拾" + (value % 10 == 0 ? "" : Digits[value % 10].ToString());
        }
    }
}
