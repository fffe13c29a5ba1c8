/*
 * Describes one field available to expressions: an alias, an xid flag, a value type, prompt text
 * and the PSM name it maps to. Every property is serialized as an XML attribute. Each also carries
 * Category, DisplayName and Description attributes for display in a property grid.
 */
using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Timers;

namespace PanSchemaSimpleExpression
{
    public class PanExpressionField
    {
       

        #region PromptName数据字段
        private string _Name = "";

        /// <summary>
        /// 表达式别名
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        [Category("设计")]//获取或设置将在其下显示此属性或事件的类别。
        [DisplayName("别名")]//获取或设置属性网格中显示的属性或事件的名。
        [Description("编辑字段别名")]//获取或设置将显示为属性网格的 Help 文本分类下的属性或事件的描述。
        public  string Name
        {
            get { return _Name; }
            // Trimming means a null value throws, and leading or trailing spaces never reach the
            // stored alias.
            set { _Name = value.Trim(); }
        }

        private bool _IsXid = false;

        /// <summary>
        /// 是否为xid
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        [Category("设计")]
        [DisplayName("IsXid")]
        [Description("IsXid")]
        public bool IsXid
        {
            get { return _IsXid; }
            set { _IsXid = value; }
        }

        /// <summary>
        /// New fields are strings until set otherwise.
        /// </summary>
        private PanExpressionValueType _ValueType = PanExpressionValueType.StringExpression;

        /// <summary>
        /// 表达式返回类型=>FiledType//
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        [ReadOnly(true)]
        [Category("设计")]
        [DisplayName("类型")]
        [Description("查看字段表达式类型")]
        public PanExpressionValueType ValueType
        {
            // ReadOnly only affects the property grid; code and XML deserialization can still set
            // the value through the public setter.
            get { return _ValueType; }
            set { _ValueType = value; }
        }

        private string _PromptInfo = "";

        /// <summary>
        /// 用于保存用户对此表达式的一些提示信息=》Description
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        [Category("设计")]
        [DisplayName("提示信息")]
        [Description("编辑此表达式的提示信息")]
        public string PromptInfo
        {
            get { return _PromptInfo; }
            // Prompt text and PsmName get the same special-character substitution as dataset and
            // field names, so any comparison against them needs substituted strings too.
            set { _PromptInfo = PanExpressionDataSet.ReplaceSpecialChar(value); }
        }

        private string _PsmName = "";

        /// <summary>
        /// psm对应的参数名
        /// </summary>
        [System.Xml.Serialization.XmlAttribute]
        [Category("设计")]
        [DisplayName("PSM对应的名字")]
        [Description("PSM对应的名字，这里的格式为“表名.字段名”")]
        public string PsmName
        {
            get { return _PsmName; }
            set { _PsmName = PanExpressionDataSet.ReplaceSpecialChar(value); }
        }
        #endregion
    }
}
