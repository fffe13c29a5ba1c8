/*
 * Describes one parameter of an expression function: its value type, whether it must be a field,
 * an executive or a dataset, and a description. All of these are written as XML attributes, so a
 * parameter list round-trips through XmlSerializer.
 */
using System;
using System.Xml.Serialization;

namespace PanSchemaSimpleExpression
{
    /// <summary>
    /// 函数的参数
    /// </summary>
    public class PanExpressionFuncionParameter
    {
        /// <summary>
        /// Until set, the type is ErrorExpression, which the help tree labels as a type error.
        /// </summary>
        private PanExpressionValueType _ValueType = PanExpressionValueType.ErrorExpression;

        /// <summary>
        /// 值的类型
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public PanExpressionValueType ValueType
        {
            get { return _ValueType; }
            set { _ValueType = value; }
        }
        /// <summary>
        /// When this is set, the help tree appends a must-be-field note to the parameter's line.
        /// </summary>
        private bool _IsField = false;

        /// <summary>
        /// 是否为字段
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool IsField
        {
            get { return _IsField; }
            set { _IsField = value; }
        }
        private bool _IsExecutive = false;

        /// <summary>
        /// 是否为执行文件
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool IsExecutive
        {
            get { return _IsExecutive; }
            set { _IsExecutive = value; }
        }
        private bool _IsDataSet = false;

        /// <summary>
        /// 是否为DataSet
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public bool IsDataSet
        {
            get { return _IsDataSet; }
            set { _IsDataSet = value; }
        }
        private string _Description = "";

        /// <summary>
        /// 描述
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }
    }
}
