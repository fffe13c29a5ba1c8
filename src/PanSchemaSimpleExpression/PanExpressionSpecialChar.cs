/*
 * Holds two strings, SourceChar and ReplaceChar, stored as XML attributes and empty by default.
 * The code only stores them and hands them back; it does no replacing itself.
 */
using System.Xml;
using System.Xml.Serialization;

namespace PanSchemaSimpleExpression
{
    public class PanExpressionSpecialChar
    {
        private string _SourceChar = "";
        private string _ReplaceChar = "";

        [XmlAttribute()]
        public string SourceChar
        {
            get
            {
                return _SourceChar;
            }
            set
            {
                _SourceChar = value;
            }
        }

        [XmlAttribute()]
        public string ReplaceChar
        {
            get
            {
                return _ReplaceChar;
            }
            set
            {
                _ReplaceChar = value;
            }
        }
    }
}
