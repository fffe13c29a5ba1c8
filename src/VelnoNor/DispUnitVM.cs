/*
 * Holds the settings of one display item as a plain set of public fields with defaults. The fields
 * cover grid layout, card layout, field type and validation flags, and server-side expressions
 * that each have a script counterpart. The class has no methods, so nothing ties the fields to
 * each other. A new instance starts with empty strings, zero sizes, empty collections and flags
 * that are false except for two.
 */
using System;
using System.Collections.Generic;
using VelnoNor.Utils;
using SelvaNo.Base;

namespace VelnoNor
{
    /// <summary>
    /// 显示项
    /// </summary>
    public class DispUnitVM
    {
        public string ID = "";
        public string Name = "";

        /// <summary>
        /// ColumnWidth, GridAlignType and GridOrder start at zero and empty, so a grid reading them
        /// gets no width, alignment or order unless a caller sets one.
        /// </summary>
        public decimal ColumnWidth = 0;
        public String GridAlignType = "";
        public decimal GridOrder = 0;


        public String Field = "";
        public String ValueType = "";
        /// <summary>
        /// Label alignment is the only layout string with a non-empty default, so labels are
        /// right-aligned unless a caller overrides it.
        /// </summary>
        public String LabelAlign = "right";
        /// <summary>
        /// 是否有日期添加的日历按钮
        /// </summary>
        public bool DoesCalendarAdd = false;
        public bool IsQueryField = false;
        public bool IsValueSet = false;
        public bool IsSpecial = false;
        public bool IsButton = false;
        public bool IsList = false;
        public bool IsPopCardWindow = false;
        public bool IsPopTreeWindow = false;

        public String PopWindowName = "";
        public String ValueSetCard = "";
        public bool ShowAsEmnu = false;
        public bool HasDefault = false;
        public bool DoesEncrypt = false;
        public bool DoesContentHide = false;
        public bool IsGroupMainField = false;
        public String DependKeyField = "";
      /// <summary>
      /// 影响的关联字段
      /// </summary>
        public string RelatedField = "";
        /// <summary>
        /// IsReadonly and FieldNullable start true, unlike every other flag here, so a new item is
        /// read-only and nullable until a caller turns these off.
        /// </summary>
        public bool IsReadonly = true;
        public bool FieldNullable = true;
        /// <summary>
        /// Length and fraction start at zero, and nothing records whether they were set, so an
        /// explicit zero looks the same as an unset value.
        /// </summary>
        public decimal FieldLength = 0;
        public decimal FieldFraction = 0;

        public bool IsSequenceField = false;


        public decimal LabelWidth = 0;
        public decimal ContentWidth = 0;

        public decimal Width = 0;
        public bool IsMultiLine = false;
        public decimal Height = 0;

        /// <summary>
        /// The two limit flags are kept apart from LowerLimitJs, UpperLimitJs and the limit
        /// expressions below, and nothing here checks that a flag set to true has a non-empty
        /// script.
        /// </summary>
        public bool HasLowerLimit = false;
        public bool HasUpperLimit = false;
        public String LowerLimitJs = "";
        public String UpperLimitJs = "";
        public bool IsAddUp = false;
        public bool HideInCard = false;
        public bool HideInGrid = false;
        public bool AllowInputNeverValidate = false;
        public bool IsExtendCombineWindowField = false;
        public string SumToField = "";

        public bool HasRelateFields = false;
        public bool DoesExecutiveReturn = false;
        public bool OnlyAllowSelectInput = false;
        public bool DoesShowThousandSign = false;
        /// <summary>
        /// RelateField and DropDownFields are created empty with each instance, so callers can add
        /// to them without a null check; Dictionary.Add throws on a duplicate key.
        /// </summary>
        public Dictionary<string,string> RelateField = new Dictionary<string,string>();
        public string ExecutiveId = "";
        public string LowerMoneyNumber = "";
        public string Brief = "";
        public string DataMasking = "";
        public List<string> DropDownFields = new List<string>();
        /// <summary>
        /// Each expression here has a Js-suffixed partner further down, such as
        /// DefaultExpressionJs, and nothing in the class keeps a pair in step when one side
        /// changes.
        /// </summary>
        public string DefaultExpression = "";
        public string ValueExpression = "";
        public string ClientExpression = "";
        public string NullableExpression = "";
        public string ReadonlyExpression = "";
        public string VisibleExpression = "";

        //下限表达式
        public string LowerLimitExpression = "";
        //上限表达式
        public string UpperLimitExpression = "";

        public string DefaultExpressionJs = "";
        public string ValueExpressionJs = "";
        public string ClientExpressionJs = "";
        public string NullableExpressionJs = "";
        public string ReadonlyExpressionJs = "";
        public string VisibleExpressionJs = "";

        //金额小写
        public string LowercaseMoneyField = "";

        public string LowerLimitExpressionJs = "";
        public string UpperLimitExpressionJs = "";
    }
}
