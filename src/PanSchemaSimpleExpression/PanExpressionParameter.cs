/*
 * Defines one expression parameter and holds the English and Chinese names of the built-in system
 * parameters. Once IsSystemParameter is true, the setters for Name, ValueType and PromptInfo
 * ignore new values. A system parameter must therefore be given those values before the flag is
 * raised, and InitializeSystemParameters in the collection follows that order. Inner and
 * Description stay writable at all times. The component-model attributes control how each property
 * shows in a property grid, and XmlAttribute stores each property as an attribute.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using AlveLix;

namespace PanSchemaSimpleExpression
{
    /// <summary>
    /// One named, typed value that an expression can reference. It can be a user-defined parameter
    /// or a fixed system parameter.
    /// </summary>
    public class PanExpressionParameter
    {
        // 单据参数
        public const String CurrentUserName = "CurrentUserName";
        public const String CurrentUserCode = "CurrentUserCode";
        public const String CurrentUserID = "CurrentUserID";
        public const String CurrentUserRole = "CurrentUserRole";
        public const String CurrentUserRoleCode = "CurrentUserRoleCode";
        public const String CurrentUserRoleID = "CurrentUserRoleID";
        public const String CurrentWindowRecordID = "CurrentWindowRecordID";

        public const String CurrentDocType = "CurrentDocType";
        public const String CurrentDocStatus = "CurrentDocStatus";

        /// <summary>
        /// Chinese names used as the parameter Name when English names are not requested. They are
        /// always used as PromptInfo.
        /// </summary>
        public const String CNameCurrentUserName = "当前用户名";
        public const String CNameCurrentUserCode = "当前用户编码";
        public const String CNameCurrentUserID = "当前用户ID";
        public const String CNameCurrentUserRole = "当前角色名";
        public const String CNameCurrentUserRoleCode = "当前角色编码";
        public const String CNameCurrentUserRoleID = "当前角色ID";
        public const String CNameCurrentWindowRecordID = "当前记录ID";

        public const String CNameCurrentDocType = "当前单据类型";
        public const String CNameCurrentDocStatus = "当前单据状态";

        #region 属性
        /// <summary>
        /// New parameters are named "P1" until renamed.
        /// </summary>
        private String _Name = "P1";

        private PanExpressionValueType _ValueType = PanExpressionValueType.StringExpression;

        /// <summary>
        /// Defaults to true, so a new parameter does not ask for user input until Inner is cleared.
        /// </summary>
        private bool _Inner = true;

        private bool _IsSystemParameter = false;

        private String _PromptInfo = "";

        private String _Description = "";

        /// <summary>
        /// 名称
        /// </summary>
        [XmlAttribute()]
        [Category("设计")]
        [DisplayName("名称")]
        [Description("编辑参数名称")]
        public String Name
        {
            get
            {
                return this._Name;
            }
            set
            {
                // A system parameter keeps its name. The write is silently dropped, with no
                // exception.
                if (!this.IsSystemParameter)
                {
                    this._Name = value;
                }
            }
        }

        [XmlAttribute()]
        [Category("设计")]
        [DisplayName("类型")]
        [Description("编辑参数类型")]
        public PanExpressionValueType ValueType
        {
            get
            {
                return _ValueType;
            }
            set
            {
                if (!this.IsSystemParameter)
                {
                    _ValueType = value;
                }
            }
        }

        [XmlAttribute()]
        [Category("设计")]
        [DisplayName("内部使用")]
        [Description("内部使用，打开报表时不需要接收传递值，也就是作为子报表时，父报表看不到此参数")]
        public bool Inner
        {
            get
            {
                return _Inner;
            }
            set
            {
                _Inner = value;
            }
        }

        /// <summary>
        /// ReadOnly(true) only affects the property grid. Code can still set the flag, which is how
        /// system parameters are marked.
        /// </summary>
        [XmlAttribute()]
        [ReadOnly(true)]
        [Browsable(true)]
        [Category("设计")]
        [DisplayName("系统参数")]
        [Description("是否为系统提供的参数")]
        public bool IsSystemParameter
        {
            get
            {
                return _IsSystemParameter;
            }
            set
            {
                _IsSystemParameter = value;
            }
        }

        [XmlAttribute()]
        [Category("设计")]
        [DisplayName("提示信息")]
        [Description("提示信息")]
        public String PromptInfo
        {
            get
            {
                return _PromptInfo;
            }
            set
            {
                if (!this.IsSystemParameter)
                {
                    _PromptInfo = value;
                }
            }
        }

        [XmlAttribute()]
        [Category("设计")]
        [DisplayName("描述")]
        [Description("描述")]
        public String Description
        {
            get
            {
                return _Description;
            }
            set
            {
                _Description = value;
            }
        }
        #endregion

        /// <summary>
        /// 得到是否需要用户输入的值
        /// </summary>
        /// <returns>需要，返回true；否则返回false</returns>
        public bool DoesNeedUserInput()
        {
            // Example: with Inner false and IsSystemParameter false the result is true. Any system
            // parameter, or any inner one, gives false.
            return (!Inner && !this.IsSystemParameter);
        }

    }
}
