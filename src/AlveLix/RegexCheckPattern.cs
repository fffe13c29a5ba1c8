/*
 * Static validators test strings against fixed regular expressions: names that may contain Chinese
 * characters, mobile number prefixes, e-mail addresses, report field names and line breaks. Two
 * more methods detect or strip CSS comments. Each method builds its Regex at call time and reports
 * whether a match was found, so no state is shared between calls.
 */
using System;
using System.Text.RegularExpressions;
using System.Data.OleDb;

namespace AlveLix
{
    /// <summary>
    /// 用于检验用户名,密码.手机号码
    /// </summary>
    public class RegexCheckPattern
    {
        #region 字符串正则表达式验证
        /// <summary>
        /// The range 一-龥 covers the CJK Unified Ideographs block from U+4E00 to U+9FA5. The first
        /// character may be one of these, an ASCII letter or an underscore, but not a digit; later
        /// characters may also be digits.
        /// </summary>
        private const string StrValidPattern = @"^[一-龥A-Za-z_][一-龥A-Za-z0-9_]*$";
        #endregion

        #region 手机号码验证正则
        //手机号码验证
        private const string PhoneNoValidPattern = @"^1[3,5]{1}\d{9}$";
        //移动
        private const string MPhoneNoValidPattern = @"^13[4-9]\d{8}$|^15\d{9}$";
        //联通
        private const string UMPhoneNoValidPattern = @"^13[0-3]\d{8}$";
        #endregion


        #region CSS
        /// <summary>
        /// 检查CSS中的注释
        /// </summary>
        private const string CssCheckPattern = @"/\*[\s\S]*?\*/";
        /// <summary>
        /// 检查CSS中的注释
        /// </summary>
        private const string CssCommentPattern = @"/\*[^(\*/)]+(\*/)";
        #endregion

        #region    rdlc中合法的字符串
        /// <summary>
        /// rdlc中的第一个合法字符必须是字母(^[A-Za-z]+$)
        /// </summary>
        private const string CLS1ValidPattern = @"^[A-Za-z]+$";
        /// <summary>
        /// 这个合法字符必须是(^\w+$)
        /// \w数字,英文下划线,不能是特殊符号
        /// </summary>
        private const string CLS2ValidPattern = @"^\w+$";
        #endregion

        /// <summary>
        /// 字符串验证
        /// </summary>
        /// <param name="Value">待验证的字符串</param>
        /// <param name="MaxLength">设置字符串最大长度,如果是0,则默认为不用规定长度</param>
        /// <returns>匹配成功返回True,失败返回False</returns>
        public static bool ValidateString(string Value, int MaxLength)
        {
            // L is the number of characters allowed after the first one. For example, MaxLength 5
            // gives L 4 and the quantifier {0,4}, so accepted strings are 1 to 5 characters long.
            int L = MaxLength - 1;
            string StrRegex = StrValidPattern;
            // A MaxLength of zero or less keeps the unbounded pattern, and L is then not used.
            if (MaxLength > 0)
            {
                StrRegex = @"^[一-龥A-Za-z_][一-龥A-Za-z0-9_]{0," + L.ToString() + @"}$";
            }
            Regex r = new Regex(StrRegex);
            Match m1 = r.Match(Value);
            if (!m1.Success)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public static bool ValidateString(string Value)
        {
            return ValidateString(Value, 0);
        }

        /// <summary>
        /// 手机号码验证
        /// </summary>
        /// <param name="phoneNo">待验证的手机号码</param>
        /// <returns>匹配成功返回True,失败返回False</returns>
        public static bool ValidatePhoneNo(string phoneNo)
        {
            // The pattern needs exactly 11 characters: a leading 1, one character from the class,
            // then nine digits.
            Regex r = new Regex(PhoneNoValidPattern);
            Match m1 = r.Match(phoneNo);
            if (!m1.Success)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 移动手机号码验证
        /// </summary>
        /// <param name="mobilePhoneNo">待验证的移动手机号码</param>
        /// <returns>匹配成功返回True,失败返回False</returns>
        public static bool ValidateMPhoneNo(string mobilePhoneNo)
        {
            // Accepts 134 to 139 followed by eight digits, or 15 followed by nine digits; either
            // way the number has 11 digits.
            Regex r = new Regex(MPhoneNoValidPattern);
            Match m1 = r.Match(mobilePhoneNo);
            if (!m1.Success)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 联通手机验证
        /// </summary>
        /// <param name="unicomMobilePhoneNo">待验证的联通手机号码</param>
        /// <returns>匹配成功返回True,失败返回False</returns>
        public static bool ValidateUMPhoneNo(string unicomMobilePhoneNo)
        {
            // Accepts only 130 to 133 followed by eight digits.
            Regex r = new Regex(UMPhoneNoValidPattern);
            Match m1 = r.Match(unicomMobilePhoneNo);
            if (!m1.Success)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 判断CSS中是否有注释
        /// CSS中注释格式:/*...*/
        /// </summary>
        /// <param name="Comment">CSS串</param>
        /// <returns>无匹配则返回True,否则返回False</returns>
        public static bool ValidateCssComment(string Comment)
        {
            Regex regex = new Regex(CssCheckPattern);
            Match match1 = regex.Match(Comment);
            string rStr = string.Empty;

            if (!match1.Success)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 去掉文件中所有的CSS注释
        /// CSS中注释格式:/*...*/
        /// </summary>
        /// <param name="cssStr">CSS字符串</param>
        public static void RemoveCssComments(ref string cssStr)
        {
            // The ref parameter means the caller's string is replaced. Matches are collected from
            // the original text, and each one is removed with string.Replace, which drops every
            // occurrence at once.
            Regex r = new Regex(CssCommentPattern);
            MatchCollection m = r.Matches(cssStr);
            for (int i = 0; i < m.Count; i++)
            {
                cssStr = cssStr.Replace(m[i].ToString(), "");
            }
        }


        /// <summary>
        /// 检验email地址是否合法
        /// </summary>
        /// <param name="address">email对象</param>
        /// <returns></returns>
        public static bool IsValidEmailAddress(string address)
        {
            return Regex.IsMatch(address, @"^\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*$");
        }

        /// <summary>
        /// 检查字符串是否是RDLC中合法的字符串
        /// </summary>
        /// <param name="nameStr"></param>
        /// <returns></returns>
        public static bool ValidateClsNameInRDLC(string nameStr)
        {
            //命名规则:第一个字符必须为字母[A-Za-z]
            //第二个字符必须为[A-Za-z0-9_]
            if (nameStr != null && nameStr != "" &&
                Regex.IsMatch(nameStr.Substring(0, 1), CLS1ValidPattern) &&
                Regex.IsMatch(nameStr, CLS2ValidPattern))
            {
                // Reached only for a non-null, non-empty string, which is why those checks come
                // before Substring(0, 1). Its first character must be an ASCII letter, and every
                // character must match \w, which in .NET also matches non-ASCII letters and
                // digits.
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 判断是否有换行键
        /// </summary>
        /// <param name="ValueToCheck"></param>
        /// <returns></returns>
        public static bool CheckChangLine(string ValueToCheck)
        {
            // The top-level | splits this into two alternatives. The first is non-space characters
            // at a line start followed by one or more XML-escaped &#xD;&#xA; pairs. The second is
            // the literal text backslash-r backslash-n (not real control characters) followed by
            // non-space characters up to a line end.
            string pattern =
            @"^(\S)+((\&\#xD;\&\#xA;)+)|(\\r\\n)(\S)+$";//找到所有直接\r\n换行的数据
            // IgnoreCase lets &#xd;&#xa; match as well. Multiline makes ^ and $ apply at every
            // line.
            RegexOptions options = RegexOptions.IgnoreCase
                | RegexOptions.Multiline
                | RegexOptions.IgnorePatternWhitespace;
            Regex regex = new Regex(pattern, options);
            Match match1 = regex.Match(ValueToCheck);
            if (!match1.Success)
            {
                return false;
            }
            else
            {
                return true;
            }
        }


    }
}
