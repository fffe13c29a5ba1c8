/*
 * Holds the function and special-character arrays read from XML, and finds a function by name.
 */
using System;
using System.Xml.Serialization;

namespace PanSchemaSimpleExpression
{
    /// <summary>
    /// 函数集合
    /// </summary>
    public class PanExpressionFunctionCollection
    {
        public PanExpressionFunction GetFunction(string FunctionName)
        {
            // The request is trimmed and lowercased, then compared with each function's lowercased
            // Name, so " SUM " matches "Sum". The first match wins, and no match gives null.
            // Functions must be set first, because the loop iterates it directly.
            FunctionName = FunctionName.Trim().ToLower();
            PanExpressionFunction[] funs= Functions;
            foreach (PanExpressionFunction p in funs)
            {
                if (p.Name.ToLower() == FunctionName)
                    return p;
            }
            return null;
        }

       [XmlArray("Functions")]
       [XmlArrayItem("Function")]
        public PanExpressionFunction[] Functions
        {
            get { return _Functions; }
            set { _Functions = value; }
        }

        [XmlArray("SpecialChars")]
        [XmlArrayItem("SpecialChar")]
        public PanExpressionSpecialChar[] SpecialChars
        {
            get { return _SpecialChars; }
            set { _SpecialChars = value; }
        }

        /// <summary>
        /// Both arrays start null until assigned or deserialized.
        /// </summary>
        private PanExpressionFunction[] _Functions = null;
        private PanExpressionSpecialChar[] _SpecialChars = null;
    }
}
