/*
 * Holds the values used to fill a card's code fields: a SequenceValueList per card, made of
 * SequenceValue entries that each name a field and carry a code value plus prefix and suffix
 * strings. Callers such as DBOperationInterface.Insert take the list as an optional argument.
 */
using System.Collections.Generic;

namespace VelnoNor.ExternalServiceInterface
{
    /// <summary>
    /// 为表单编码字段赋值的实体类，原为表达式----根据业务规则赋值为单据编号
    /// </summary>
    public class SequenceValueList : List<SequenceValue>
    {
        private string _CardName = "";

        public string CardName
        {
            get { return _CardName; }
            set { _CardName = value; }
        }

        /// <summary>
        /// A string overload next to List's int indexer: a linear scan with case-sensitive
        /// comparison that returns the first entry whose FieldName matches. It returns null when
        /// none matches, and later duplicates are never reached.
        /// </summary>
        public SequenceValue this[string fieldName]
        {
            get
            {
                foreach (SequenceValue aDict in this)
                {
                    if (aDict.FieldName == fieldName)
                        return aDict;
                }
                return null;
            }
        }
    }

    /// <summary>
    /// 为表单编码字段赋值的实体类，原为表达式----根据业务规则赋值为单据编号
    /// </summary>

    public class SequenceValue
    {
        /// <summary>
        /// Defaults to an empty string, so a field that was never named matches only the lookup key
        /// "".
        /// </summary>
        private string _FieldName = "";

        public string FieldName
        {
            get { return _FieldName; }
            set { _FieldName = value; }
        }

        /// <summary>
        /// 控件取值序列
        /// </summary>
        private string _CodeValue = "";

        public string CodeValue
        {
            get { return _CodeValue; }
            set { _CodeValue = value; }
        }

        /// <summary>
        /// 控件前缀取值时间，用逗号来分隔，以,结尾
        /// </summary>
        private string _PreValue = "";

        public string PreValue
        {
            get { return _PreValue; }
            set { _PreValue = value; }
        }

        /// <summary>
        /// 控件后缀取值时间，用逗号来分隔，以,结尾
        /// </summary>
        private string _PostValue = "";

        public string PostValue
        {
            get { return _PostValue; }
            set { _PostValue = value; }
        }
    }
}
