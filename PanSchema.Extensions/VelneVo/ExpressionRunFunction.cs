/*
 * Helper functions that mirror SQL built-ins. They cover date differences in year, month, day or
 * hour units and text-to-number, date and time conversion in fixed layouts. They also provide
 * formatting back to text, rounding, absolute value, string slicing and trimming, and typed IIF
 * overloads. Most members accept nullable values and return null, an empty string or 0 when
 * IsNullOrBlank or IsNullOrDBNull reports the input as missing. The difference functions,
 * SubString, Left, Right and Stuff read their arguments directly, so missing or out-of-range
 * values throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VelnoNor.ExpressionRun;
using AlveLix;

namespace VelneVo
{
    /// <summary>
    /// Holds no state. Every member depends only on its arguments, the clock and the two format
    /// constants below.
    /// </summary>
    public class ExpressionRunFunction
    {
        /// <summary>
        /// The exact layout required by To_Time and produced by the one-argument
        /// To_Char(DateTime?).
        /// </summary>
        private const string TimeFormat = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// The exact layout required by To_Date.
        /// </summary>
        private const string DateFormat = "yyyy-MM-dd";
        /// <summary>
        /// 年月日时分秒
        /// </summary>
        /// <param name="StartDate"></param>
        /// <param name="EndDate"></param>
        /// <param name="Units"></param>
        /// <returns></returns>
        public double? DateTime_Diff(DateTime? StartDate,DateTime? EndDate, string Units)
        {
            // Each part is a raw field difference and may be negative, with no borrowing, so the
            // fractions below correct the total. Seconds are ignored, and a null date throws when
            // Value is read. Example: start month 11 day 20 at 10:00, end month 1 day 5 of the
            // next year at 08:00 gives year 1, month -10, date -15 and hour -2.
            int year = EndDate.Value.Year - StartDate.Value.Year;
            int month = EndDate.Value.Month - StartDate.Value.Month;
            int date = EndDate.Value.Day - StartDate.Value.Day;
            int hour = EndDate.Value.Hour - StartDate.Value.Hour;
            int minute = EndDate.Value.Minute - StartDate.Value.Minute;
            switch (Units)
            {
                case "年":
                   // With the example above: 1 + (-0.833) + (-0.041) + round(-2/8760, 3) = -0.000,
                   // totalling about 0.126 years. Minutes are not used for this unit.
                   return year + Math.Round(month / 12.0,3) + Math.Round(date / 365.0,3) + Math.Round(hour / (365 * 24.0),3);
                case "月":
                    // With the example above: 12 - 10 + (-0.5) + round(-2/720, 2) = 1.5 months.
                    return year * 12 + month + Math.Round(date / 30.0,2) + Math.Round(hour / (30 * 24.0),2);
                case "天":
                    // This counts whole calendar days, then adds the hour field difference in
                    // tenths of a day. From 23:00 to 01:00 the next day gives 1 + round(-22/24, 1)
                    // = 0.1.
                    return (EndDate.Value.Date - StartDate.Value.Date).Days + Math.Round(hour / 24.0,1) + Math.Round(minute / (24 * 60.0),1);
                case "小时":
                    // From 23:30 to 01:00 the next day gives 24 - 22 + round(-30/60, 1) = 1.5
                    // hours.
                    return (EndDate.Value.Date - StartDate.Value.Date).Days * 24 + hour + Math.Round(minute / 60.0,1);
                default:
                    // An unknown unit returns 0, not null.
                    return 0;
            }
        }
        /// <summary>
        /// 年月日
        /// </summary>
        /// <param name="StartDate"></param>
        /// <param name="EndDate"></param>
        /// <param name="Units"></param>
        /// <returns></returns>
        public double? Date_Diff(DateTime? StartDate, DateTime? EndDate, string Units)
        {
            // This is the same field-wise scheme without time. From month 1 day 31 to month 2 day
            // 1 of the same year, the year unit gives 0.083 - 0.082 = about 0.001, the month unit
            // gives 1 - 1.0 = 0, and the day unit gives 1.
            int year = EndDate.Value.Year - StartDate.Value.Year;
            int month = EndDate.Value.Month - StartDate.Value.Month;
            int date = EndDate.Value.Day - StartDate.Value.Day;
            switch (Units)
            {
                case "年":
                    return year + Math.Round(month / 12.0, 3) + Math.Round(date / 365.0, 3);
                case "月":
                    return year * 12 + month + Math.Round(date / 30.0, 2);
                case "天":
                    return (EndDate.Value.Date - StartDate.Value.Date).Days;
                default:
                    return 0;
            }
        }
        public  decimal? To_Number(string str)
        {
            // Blank input returns null. Any other text must parse as a decimal in the current
            // culture, or decimal.Parse throws.
            if (str.IsNullOrBlank())
                return null;
            return decimal.Parse(str);
        }

        public DateTime? To_Date(string str)
        {
            if (str.IsNullOrBlank())
                return null;
            // Only exactly yyyy-MM-dd parses. Any time part or other layout throws
            // FormatException.
            return DateTime.ParseExact(str, DateFormat, System.Globalization.CultureInfo.CurrentCulture);
        }

        public DateTime? To_Time(string str)
        {
            if (str.IsNullOrBlank())
                return null;
            // Only exactly yyyy-MM-dd HH:mm:ss parses, with a 24-hour clock.
            return DateTime.ParseExact(str, TimeFormat, System.Globalization.CultureInfo.CurrentCulture);
        }

        public string To_Char(decimal? val)
        {
            if (val.IsNullOrDBNull())
                return "";
            // A present value is written with decimal's default text form in the current culture.
            return val.ToString();
        }
        public string To_Char(DateTime? val)
        {
            if (val.IsNullOrDBNull())
                return "";
            return val.Value.ToString(TimeFormat);
        }
        public string To_Char(DateTime? val, string format)
        {
            if (val.IsNullOrDBNull())
                return "";
            // The format string is passed straight to DateTime.ToString, so an invalid format
            // throws.
            return val.Value.ToString(format);
        }
        /// <summary>
        /// 指定起始位置，提取从指定长度的字符串。
        /// </summary>
        /// <param name="str">原始字符串</param>
        /// <param name="startIndex">开始位置</param>
        /// <param name="length">提取的字符的个数</param>
        /// <returns></returns>
        public string SubString(string str, decimal startIndex, decimal length)
        {
            // The casts truncate toward zero, so 2.9 becomes 2. The start is 0-based, and a range
            // beyond the string throws ArgumentOutOfRangeException.
            return str.Substring((int)startIndex, (int)length);
        }
        /// <summary>
        /// 取反。对应SQL：Not
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        public bool Not(bool? b)
        {
            // Null counts as false, so Not(null) returns true.
            return b.IsNullOrDBNull() || b.Value == false;
        }
        /// <summary>
        /// 判断指定值是否为空值
        /// Null(NULL)
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public bool IsNull(bool? val)
        {
            return val.IsNullOrDBNull()  ;
        }
        public bool IsNull(DateTime? val)
        {
            return val.IsNullOrDBNull() ;
        }
        public bool IsNull(decimal? val)
        {
            return val.IsNullOrDBNull() ;
        }
        /// <summary>
        /// 求实数绝对值
        ///Abs(@N)
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public decimal? Abs(decimal? val)
        {
            return val.IsNullOrDBNull() ? null : (decimal?)Math.Abs(val.Value);

        }
        /// <summary>
        /// 返回大于或等于浮点数的最小整数
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public decimal? Ceiling(decimal? val)
        {
            // For a negative value, Ceiling moves toward zero: -2.5 becomes -2.
            return val.IsNullOrDBNull() ? null : (decimal?)Math.Ceiling(val.Value);

        }
        /// <summary>
        /// 返回小于或等于浮点数的最大整数
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public decimal? Floor(decimal? val)
        {
            // For a negative value, Floor moves away from zero: -2.5 becomes -3.
            return val.IsNullOrDBNull() ? null : (decimal?)Math.Floor(val.Value);
        }
        /// <summary>
        /// 按四舍五入法求数字的整数部分
        /// Round( @N )
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public decimal? Round(decimal? val)
        {
            // Math.Round on a decimal sends midpoints to the even neighbour, so 2.5 gives 2 and
            // 3.5 gives 4.
            return val.IsNullOrDBNull() ? null : (decimal?)Math.Round(val.Value);
        }
        /// <summary>
        /// 按精度accuracy  四舍五入法求数字
        /// Round( @N,accuracy )
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public decimal? Round(decimal? val, decimal? accuracy)
        {
            // Convert.ToInt32 rounds a fractional accuracy to the nearest integer, and a null
            // accuracy becomes 0. Math.Round throws when the result lies outside 0 to 28.
            return val.IsNullOrDBNull() ? null : (decimal?)Math.Round(val.Value, Convert.ToInt32(accuracy));
        }
        /// <summary>
        /// 提取从左边开始指定长度的字符串
        /// </summary>
        /// <param name="str"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public string Left(string str, decimal? length)
        {
            // A null length throws when Value is read. A length longer than the string throws
            // ArgumentOutOfRangeException.
            return str.Substring(0, (int)length.Value);
        }
        /// <summary>
        /// 提取从右边开始指定长度的字符串
        /// </summary>
        /// <param name="str"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public string Right(string str, decimal? length)
        {
            // The slice starts at Length minus length, so Right("ABCDE", 2) starts at 3 and gives
            // "DE".
            return str.Substring(str.Length - (int)length.Value, (int)length.Value);
        }
        /// <summary>
        /// 删除原字符串中指定的X个字符，并将指定的字符串插入到指定的开始位置X处
        /// Stuff(Str1,index,length,Str2)
        /// </summary>
        /// <param name="str">原始字符串</param>
        /// <param name="index">开始删除处的下标位置</param>
        /// <param name="length">删除字符的个数</param>
        /// <param name="subStr">插入的子字符串</param>
        /// <returns></returns>
        public string Stuff(string str, decimal? index, decimal? length, string subStr)
        {
            // The method removes first, then inserts at the same index. Stuff("ABCDEF", 1, 2,
            // "xy") removes "BC" to leave "ADEF", then gives "AxyDEF".
            return str.Remove((int)index.Value, (int)length.Value).Insert((int)index.Value, subStr);
        }
        /// <summary>
        /// 将字符串中的大写字母转化为小写
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public string Lower(string str)
        {
            return str.IsNullOrDBNull() ? null : str.ToLower();
        }
        /// <summary>
        /// 将字符串中的小字母转化为大写
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public string Upper(string str)
        {
            return str.IsNullOrDBNull() ? null : str.ToUpper();
        }
        /// <summary>
        /// 删除的字符串的左端的空格
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public string LTrim(string str)
        {
            // Only the space character is trimmed here, while Trim below removes all leading and
            // trailing whitespace.
            return str.IsNullOrDBNull() ? null : str.TrimStart(' ');
        }
        /// <summary>
        /// 返回指定字符串表达式的字符（而不是字节）个数。
        /// 对应SQL：Len
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public int Len(string str)
        {
            // A null string counts as length 0 rather than giving null.
            return str.IsNullOrDBNull() ? 0 : str.Length;
        }
        /// <summary>
        /// 删除的字符串的右端的空格
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public string RTrim(string str)
        {
            return str.IsNullOrDBNull() ? null : str.TrimEnd(' ');
        }
        /// <summary>
        /// 转换为一定数量的空格
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public string Space(decimal? count)
        {
            if (count.IsNullOrDBNull())
                return null;
            StringBuilder val = new StringBuilder();
            // The loop compares int i with a decimal count, so a fractional count rounds up: 2.5
            // gives three spaces. Zero or a negative count gives an empty string.
            for (int i = 0; i < count; i++)
                val.Append(" ");
            return val.ToString();
        }
        /// <summary>
        /// 进行字符串的替换
        /// </summary>
        /// <param name="str"></param>
        /// <param name="strA"></param>
        /// <param name="strB"></param>
        /// <returns></returns>
        public string Replace(string str, string strA, string strB)
        {
            if (str.IsNullOrDBNull())
                return null;
            // String.Replace throws when strA is null or empty.
            return str.Replace(strA, strB);
        }
        /// <summary>
        /// 返回系统日期（只返回年月日）
        /// SysDate
        /// </summary>
        /// <returns></returns>
        public DateTime SysDate()
        {
            // Returns today at midnight in local time.
            return DateTime.Now.Date;
        }
        /// <summary>
        /// 返回系统时间(年月日时分秒)
        /// SysTime
        /// </summary>
        /// <returns></returns>
        public DateTime SysTime()
        {
            return DateTime.Now;
        }
        /// <summary>
        /// 删除的字符串的前端和后端的空格
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public string Trim(string str)
        {
            return str.IsNullOrDBNull() ? null : str.Trim();
        }
        /// <summary>
        /// IIF
        /// </summary>
        /// <param name="sign"></param>
        /// <param name="valA"></param>
        /// <param name="valB"></param>
        /// <returns></returns>
        public string IIF(bool? sign, string valA, string valB)
        {
            // Only a sign that actually holds true selects valA. False and null both select valB.
            return true.Equals(sign)?valA:valB;

        }
        public DateTime? IIF(bool? sign, DateTime? valA, DateTime? valB)
        {
            return true.Equals(sign) ? valA : valB;

        }
        public decimal? IIF(bool? sign, decimal? valA, decimal? valB)
        {
            return true.Equals(sign) ? valA : valB;

        }
        public bool? IIF(bool? sign, bool? valA, bool? valB)
        {
            return true.Equals(sign) ? valA : valB;

        }
    }

 
}
