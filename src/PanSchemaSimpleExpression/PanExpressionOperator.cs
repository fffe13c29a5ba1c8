/*
 * Holds XML-serializable operator definitions and a collection that looks them up by name. Each
 * definition has a name, a description, where it may run, whether it acts as an operator, whether
 * it must be split by blanks, and its result type. The collection builds its name lookup the first
 * time GetOperator is called, from the Operators list. The list must therefore be filled first,
 * and later changes to the list do not reach lookups that were already built.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace PanSchemaSimpleExpression
{
    //描述了每个操作符如何使用的信息集合（一条操作符集中到某一个位置的信息）
    public class PanExpressionOperator
    {
        /// <summary>
        /// The backing field read and written by the MustBlankSplit property. Defaults to false.
        /// </summary>
        public bool _MustBlankSplit = false;
        /// <summary>
        /// 主键
        /// </summary>
        [XmlAttribute()]
        public String Name
        {
            get;
            set;
        }
        /// <summary>
        /// 操作符描述
        /// </summary>
        [XmlAttribute()]
        public String Description
        {
            get;
            set;
        }
        /// <summary>
        /// 服务器端执行
        /// </summary>
        [XmlAttribute()]
        public Boolean RunOnServer
        {
            get;
            set;
        }
        /// <summary>
        /// 客户端执行
        /// </summary>
        [XmlAttribute()]
        public Boolean RunOnClient
        {
            get;
            set;
        }
        /// <summary>
        /// 数据库执行
        /// </summary>
        [XmlAttribute()]
        public Boolean RunOnDB
        {
            get;
            set;
        }
        /// <summary>
        /// 是否作为操作符执行
        /// </summary>
        [XmlAttribute()]
        public Boolean IsOperator
        {
            get;
            set;
        }

        /// <summary>
        /// 是否操作符两端需要添加空格
        /// </summary>
        [XmlAttribute()]
        public Boolean MustBlankSplit
        {
            get
            {
                return _MustBlankSplit;
            }
            set
            {
                _MustBlankSplit = value;
            }
        }

        /// <summary>
        /// 返回类型
        /// </summary>
        [XmlAttribute()]
        public PanExpressionValueType Type
        {
            get;
            set;
        }
    }
    /// <summary>
    /// Wraps the operator list read from or written to XML, and adds lookup by name.
    /// </summary>
    public class PanExpressionOperatorCollection
    {
        /// <summary>
        /// Stays null until it is assigned, for example when deserialized.
        /// </summary>
        private List<PanExpressionOperator> _Operators = null;

        /// <summary>
        /// 操作符集合
        /// </summary>
        [XmlArray("Operators"), XmlArrayItem("Operator")]
        public List<PanExpressionOperator> Operators
        {
            get
            {
                return _Operators;
            }
            set
            {
                _Operators = value;
            }
        }

        /// <summary>
        /// 字典集合
        /// </summary>
        private Dictionary<string, PanExpressionOperator> _NameToOperators = null;

        /// <summary>
        /// 通过操作符名称获取操作符定义对象
        /// </summary>
        /// <param name="operatorName">操作符名称</param>
        /// <returns>操作符定义对象</returns>
        public PanExpressionOperator GetOperator(String operatorName)
        {
            // The lookup is built once. After that every call uses the cached dictionary, even if
            // Operators has been replaced since.
            if (null == this._NameToOperators)
            {
                this._NameToOperators = new Dictionary<string, PanExpressionOperator>();
                foreach (PanExpressionOperator ope in this.Operators)
                {
                    // Dictionary.Add throws ArgumentException when two operators share a name, and
                    // ArgumentNullException for a null name. Keys are case-sensitive under the
                    // default comparer.
                    this._NameToOperators.Add(ope.Name, ope);
                }
            }
            // An unknown name throws KeyNotFoundException; it does not return null.
            return this._NameToOperators[operatorName];
        }
    }
}
