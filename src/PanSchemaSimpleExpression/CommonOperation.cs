using System;
using System.Linq;
using System.Text.RegularExpressions;
using AlveLix;

namespace PanSchemaSimpleExpression
{
    /// <summary>
    /// 内置函数公用库
    /// </summary>
    public class CommonOperation
    {
        #region 运算，加、减、乘、除、乘方
        /// <summary>
        /// 加法
        /// </summary>
        /// <param name="strA"></param>
        /// <param name="strB"></param>
        /// <returns></returns>
        public string Add(string strA, string strB)
        {
            // This is string concatenation, and a null operand counts as empty, so Add(null, null)
            // is "".
            return strA + strB;
        }
        /// <summary>
        /// 加法
        /// </summary>
        /// <param name="valA"></param>
        /// <param name="valB"></param>
        /// <returns></returns>
        public decimal? Add(decimal? valA, decimal? valB)
        {
            // A null here means absent, not unknown: Add(null, 5) is 5, and only two nulls give
            // null.
            if (AlveLix.Check.IsNullOrDBNull(valA) && AlveLix.Check.IsNullOrDBNull(valB))
                return null;
            if (AlveLix.Check.IsNullOrDBNull(valA))
                return valB;
            if (AlveLix.Check.IsNullOrDBNull(valB))
                return valA;
            return valA + valB;
        }

        /// <summary>
        /// 乘法
        /// </summary>
        /// <param name="valA"></param>
        /// <param name="valB"></param>
        /// <returns></returns>
        public decimal? Multiply(decimal? valA, decimal? valB)
        {
            // The lifted operator gives null when either side is null, unlike Add. Multiply(null,
            // 3) is null.
            return valA * valB;
        }

        /// <summary>
        /// 除法-返回整数
        /// </summary>
        /// <param name="valA"></param>
        /// <param name="valB"></param>
        /// <returns></returns>
        public decimal? DivideReturnInt(decimal? valA, decimal? valB)
        {
            if (AlveLix.Check.IsNullOrDBNull(valA))
                return null;
            // A null divisor throws, while a null dividend returns null.
            if (AlveLix.Check.IsNullOrDBNull(valB))
                throw new Exception("divide null!");
            long rem = 0;
            // Both operands are cast to long first, which drops fractions toward zero. Example:
            // 7.9 and 2.5 become 7 and 2, giving 3. A divisor below 1, such as 0.5, becomes 0 and
            // throws DivideByZeroException. Values outside the long range throw OverflowException.
            return Math.DivRem((long)valA.Value, (long)valB.Value, out rem);
        }
        /// <summary>
        /// 除法
        /// </summary>
        /// <param name="valA"></param>
        /// <param name="valB"></param>
        /// <returns></returns>
        public decimal? Divide(decimal? valA, decimal? valB)
        {
            // A null on either side gives null, and a zero divisor throws DivideByZeroException.
            // Full decimal precision is kept, so 7 / 2 is 3.5.
            return (!AlveLix.Check.IsNullOrDBNull(valA) && !AlveLix.Check.IsNullOrDBNull(valB))? valA / valB:(decimal?) null;
        }
        /// <summary>
        /// 除法-返回余
        /// </summary>
        /// <param name="valA"></param>
        /// <param name="valB"></param>
        /// <returns></returns>
        public decimal? DivideReturnRem(decimal? valA, decimal? valB)
        {

            if (AlveLix.Check.IsNullOrDBNull(valA))
                return null;
            if (AlveLix.Check.IsNullOrDBNull(valB))
                throw new Exception("divide null!");
            long rem = 0;
            // Uses the same truncation as DivideReturnInt. The remainder takes the sign of the
            // dividend, so -7 and 2 give -1.
            Math.DivRem((long)valA.Value, (long)valB.Value, out rem);
            return (decimal)rem;
        }

        /// <summary>
        /// 减法
        /// </summary>
        /// <param name="valA"></param>
        /// <param name="valB"></param>
        /// <returns></returns>
        public decimal? Minus(decimal? valA, decimal? valB)
        {
            // A null on either side gives null, unlike Add, which ignores a null side.
            return valA - valB;
        }

        /// <summary>
        /// 乘方，a等于x的y次方值。
        /// </summary>
        /// <param name="valA">x（必须为数字）</param>
        /// <param name="valB">y（必须为数字）</param>
        /// <returns></returns>
        public decimal? Power(decimal? valA, decimal? valB)
        {
            // Computed in double, so large or fractional results lose decimal precision; Power(2,
            // 10) is 1024. A result outside the decimal range throws OverflowException on the cast
            // back, as does NaN, for example from a negative base with a fractional exponent.
            return (!AlveLix.Check.IsNullOrDBNull(valA) && !AlveLix.Check.IsNullOrDBNull(valB)) ? (decimal?)Math.Pow((double)valA.Value, (double)valB.Value): null;
        }
        #endregion

        #region 比较

        /// <summary>
        /// 比较：大于等于（canEqual==true）大于（canEqual==false）
        /// </summary>
        /// <param name="canEqual"></param>
        /// <param name="valB"></param>
        /// <param name="valA"></param>
        /// <returns></returns>
        public bool? MoreThan(decimal? valA, decimal? valB, bool canEqual)
        {
            // Never returns null despite the bool? type. A lifted comparison with a null side is
            // already false, so any null operand gives false. canEqual picks >= over >.
            return canEqual ? (valA >= valB && valA != null && valB != null) : (valA > valB && valA != null && valB != null);
        }

        /// <summary>
        /// 比较：大于等于（canEqual==true）大于（canEqual==false）
        /// </summary>
        /// <param name="canEqual"></param>
        /// <param name="valB"></param>
        /// <param name="valA"></param>
        /// <returns></returns>
        public bool? MoreThan(DateTime? valA, DateTime? valB, bool canEqual)
        {
            // Same rule for dates: any null operand gives false.
            return canEqual ? (valA >= valB && valA != null && valB != null) : (valA > valB && valA != null && valB != null);
        }

        /// <summary>
        /// 比较：小于等于（canEqual==true）小于（canEqual==false）
        /// </summary>
        /// <param name="valA"></param>
        /// <param name="valB"></param>
        /// <param name="canEqual"></param>
        /// <returns></returns>
        public bool? LessThan(decimal? valA, decimal? valB, bool canEqual)
        {
            // As in MoreThan, any null operand gives false, never null.
            return canEqual ? (valA <= valB && valA != null && valB != null) : (valA < valB && valA != null && valB != null);
        }

        /// <summary>
        /// 比较：小于等于（canEqual==true）小于（canEqual==false）
        /// </summary>
        /// <param name="valA"></param>
        /// <param name="valB"></param>
        /// <param name="canEqual"></param>
        /// <returns></returns>
        public bool? LessThan(DateTime? valA, DateTime? valB, bool canEqual)
        {
            return canEqual ? (valA <= valB && valA != null && valB != null) : (valA < valB && valA != null && valB != null);
        }
        #endregion

        #region 等式/不等式

        /// <summary>
        /// 相等，
        /// </summary>
        /// <returns></returns>
        public bool? Equal(decimal? valA, decimal? valB)
        {
            // Lifted equality treats two nulls as equal, so Equal(null, null) is true, and null
            // against a value is false.
            return (valA == valB);
        }
        /// <summary>
        /// 相等，
        /// </summary>
        /// <returns></returns>
        public bool? Equal(string valA, string valB)
        {
            // Ordinal, case-sensitive comparison; two null strings are equal.
            return (valA == valB);
        }
        /// <summary>
        /// 相等，
        /// </summary>
        /// <returns></returns>
        public bool? Equal(DateTime? valA, DateTime? valB)
        {
            return (valA == valB);
        }

        /// <summary>
        /// 不相等
        /// </summary>
        /// <param name="valA"></param>
        /// <param name="valB"></param>
        /// <returns></returns>
        public bool? UnEqual(decimal? valA, decimal? valB)
        {
            // The opposite of Equal: null against a value is true, and two nulls give false.
            return (valA != valB);
        }

        /// <summary>
        /// 不相等
        /// </summary>
        /// <param name="valA"></param>
        /// <param name="valB"></param>
        /// <returns></returns>
        public bool? UnEqual(DateTime? valA, DateTime? valB)
        {
            return (valA != valB);
        }

        /// <summary>
        /// 不相等
        /// </summary>
        /// <param name="valA"></param>
        /// <param name="valB"></param>
        /// <returns></returns>
        public bool? UnEqual(string valA, string valB)
        {
            return (valA != valB);
        }
        #endregion

        #region 逻辑运算，and,or

        /// <summary>
        /// 逻辑运算 and
        /// </summary>
        /// <param name="b1"></param>
        /// <param name="b2"></param>
        /// <returns></returns>
        public bool? And(bool? b1, bool? b2)
        {
            // Any null operand makes the result false, not null.
            return (!AlveLix.Check.IsNullOrDBNull(b1) && !AlveLix.Check.IsNullOrDBNull(b2))? b1.Value && b2.Value :(bool?) false;
        }

        /// <summary>
        /// 逻辑运算 or
        /// </summary>
        /// <param name="b1"></param>
        /// <param name="b2"></param>
        /// <returns></returns>
        public bool? Or(bool? b1, bool? b2)
        {
            // A null side is ignored: Or(null, false) is false, and Or(null, null) is null.
            if (AlveLix.Check.IsNullOrDBNull(b1))
                return b2;
            if (AlveLix.Check.IsNullOrDBNull(b2))
                return b1;
            return b1.Value || b2.Value;
        }
        #endregion

        #region LIKE表达式，暂时支持%和_
        /// <summary>
        /// Like表达式
        /// </summary>
        /// <param name="strA"></param>
        /// <param name="strB"></param>
        /// <returns></returns>
        public bool? Like(string strA, string strB)
        {
            // Two nulls match, but a null strA does not match a non-null pattern.
            if (!AlveLix.Check.IsNullOrDBNull(strA))
            {
                // strB must not be null once strA is set. Without % or _ this is an exact,
                // case-sensitive match.
                if (strB.Contains("_") || strB.Contains("%"))
                {
                    // Regex.Escape leaves _ and % untouched, so they survive escaping and become .
                    // and .*, while other regex characters stay literal. Example: "A_%" becomes
                    // "^A..*$". The anchors force a whole-string match.
                    strB = "^" + Regex.Escape(strB).Replace("_", ".").Replace("%", ".*") + "$";
                    System.Text.RegularExpressions.Regex r = new Regex(strB);
                    return r.IsMatch(strA);
                }
                else
                {
                    return strA.Equals(strB);
                }
            }
            else
            {
                if (AlveLix.Check.IsNullOrDBNull(strB))
                    return true;
                else
                    return false;
            }
        }
        #endregion
    }
}
