/*
 * Holds what DefaultsParameter records about one field: its name, the source DTO, and either a
 * window-value mapping or a prepared ReadRVParameter query. HasWinValue tells which of the two
 * applies.
 */
using System.Collections.Generic;
using AlveLix;

namespace VelnoNor.Utils
{
    public class SqlParam
    {
        private string _fieldName;
        private bool _hasWinValue;
        /// <summary>
        /// Starts empty. DefaultsParameter replaces it with the DTO's mapping only when that
        /// mapping has entries.
        /// </summary>
        private Dictionary<string, string> _scWinValueFieldName = new Dictionary<string, string>();
        private ReturnValueDTO _XeParam;
        /// <summary>
        /// Set only when HasWinValue is false; otherwise it stays null.
        /// </summary>
        private ReadRVParameter _rvParameter;

        /// <summary>
        /// 构造函数
        /// </summary>
        public SqlParam()
        {

        }

        /// <summary>
        /// 字段名称
        /// </summary>
        public string FieldName
        {
            get { return _fieldName; }
            set { _fieldName = value; }
        }

        /// <summary>
        /// 字段是否有引用关系
        /// </summary>
        public bool HasWinValue
        {
            get { return _hasWinValue; }
            set { _hasWinValue = value; }
        }

        /// <summary>
        /// 字段的窗口引用关系
        /// </summary>
        public Dictionary<string, string> ScWinValueFieldName
        {
            get { return _scWinValueFieldName; }
            set { _scWinValueFieldName = value; }
        }

        /// <summary>
        /// 默认值或运算的参数
        /// </summary>
        public ReturnValueDTO XeParam
        {
            get { return _XeParam; }
            set { _XeParam = value; }
        }

        /// <summary>
        /// 返回值整理的参数
        /// </summary>
        public ReadRVParameter RvParameter
        {
            get { return _rvParameter; }
            set { _rvParameter = value; }
        }

    }
}
