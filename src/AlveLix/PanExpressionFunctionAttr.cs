/*
 * Attribute that carries a category, a description and per-parameter descriptions for a custom
 * expression function.
 */
using System;

namespace AlveLix
{
    /// <summary>
    /// 标记自定义表达式函数：分类、说明、参数说明
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class PanExpressionFunctionAttr : Attribute
    {
        public string category;
        public string description;
        public string[] paramDescription;

        public PanExpressionFunctionAttr(string category, string description, string[] paramDescription)
        {
            this.category = category;
            this.description = description;
            this.paramDescription = paramDescription;
        }

        /// <summary>
        /// 第index个参数的说明，未给出时用参数名
        /// </summary>
        public string getParameterDescription(int index, string parameterName)
        {
            // Falls back to the parameter name when no array is given or the array is too short:
            // with {"amount"}, index 1 returns parameterName.
            return (paramDescription != null && index < paramDescription.Length) ? paramDescription[index] : parameterName;
        }
    }
}
