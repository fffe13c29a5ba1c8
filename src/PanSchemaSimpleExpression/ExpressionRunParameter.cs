/*
 * Holds named, typed runtime values for expression evaluation, and fills a list of them with the
 * standard current-user, current-role, current-record and current-document entries. Each
 * ExpressionRunParameter pairs a name with a PanExpressionValueType and an untyped value. The
 * collection offers two naming schemes, Chinese and English, which add the same nine values in the
 * same order. Its name lookup goes through IsSame rather than list equality.
 */
using System;
using System.Collections.Generic;

namespace PanSchemaSimpleExpression
{
    /// <summary>
    /// One name/type/value triple whose value is stored as object; the initializers below pair
    /// StringExpression with string values and NumberExpression with decimal? values.
    /// </summary>
    public class ExpressionRunParameter
    {
        private string _ParameterName = "";

        public string ParameterName
        {
            get { return _ParameterName; }
            set { _ParameterName = value; }
        }
        /// <summary>
        /// Defaults to ErrorExpression, but the only constructor always overwrites it.
        /// </summary>
        private PanExpressionValueType _ValueType = PanExpressionValueType.ErrorExpression;

        public PanExpressionValueType ValueType
        {
            get { return _ValueType; }
            set { _ValueType = value; }
        }
        private object _Value = null;

        public object Value
        {
            get { return _Value; }
            set { _Value = value; }
        }

        public ExpressionRunParameter(string paramName, PanExpressionValueType valueType, object value)
        {
            _ParameterName = paramName;
            _ValueType = valueType;
            _Value = value;
        }
    }


    public class ExpressionRunParameterCollection : List<ExpressionRunParameter>
    {
        public void InitializeCommonParametersByCnName()
        {
            // Passes null for all nine arguments, including the two that otherwise default to an
            // empty string, so the document type and status entries hold null rather than "".
            InitializeCommonParametersByCnName(null, null, null, null, null, null, null, null, null);
        }

        public void InitializeCommonParametersByCnName(
            string userCode,
            decimal? userId,
            string userName,
            string userRoleCode,
            decimal? userRoleId,
            string userRole,
            decimal? currentRecordId,
            string currentDocType="",
            string currentDocStatus=""
            )
        {
            // Adds rather than replaces, so calling an initializer twice, or both the Chinese and
            // English ones, leaves extra entries; Contains only reports whether any match exists.
            this.Add(new ExpressionRunParameter("当前用户编码", PanExpressionValueType.StringExpression, userCode));
            this.Add(new ExpressionRunParameter("当前用户ID", PanExpressionValueType.NumberExpression, userId));
            this.Add(new ExpressionRunParameter("当前用户名", PanExpressionValueType.StringExpression, userName));
            this.Add(new ExpressionRunParameter("当前角色名", PanExpressionValueType.StringExpression, userRole));
            this.Add(new ExpressionRunParameter("当前角色编码", PanExpressionValueType.StringExpression, userRoleCode));
            this.Add(new ExpressionRunParameter("当前角色ID", PanExpressionValueType.NumberExpression, userRoleId));
            this.Add(new ExpressionRunParameter("当前记录ID", PanExpressionValueType.NumberExpression, currentRecordId));
            this.Add(new ExpressionRunParameter("当前单据类型", PanExpressionValueType.StringExpression, currentDocType));
            this.Add(new ExpressionRunParameter("当前单据状态", PanExpressionValueType.StringExpression, currentDocStatus));
        }
        public void InitializeCommonParametersByEnName()
        { 
            // Same as the Chinese no-argument form: all nine values, document type and status
            // included, are null.
            InitializeCommonParametersByEnName(null, null, null, null, null, null, null, null, null);   
        }

        public void InitializeCommonParametersByEnName(
           string userCode,
           decimal? userId,
           string userName,
           string userRoleCode,
           decimal? userRoleId,
           string userRole,
           decimal? currentRecordId,
            string currentDocType="",
            string currentDocStatus=""
           )
        {
            // English names for the same nine values; the record id is exposed as
            // CurrentWindowRecordID.
            this.Add(new ExpressionRunParameter("CurrentUserCode", PanExpressionValueType.StringExpression, userCode));
            this.Add(new ExpressionRunParameter("CurrentUserID", PanExpressionValueType.NumberExpression, userId));
            this.Add(new ExpressionRunParameter("CurrentUserName", PanExpressionValueType.StringExpression, userName));
            this.Add(new ExpressionRunParameter("CurrentUserRole", PanExpressionValueType.StringExpression, userRole));            
            this.Add(new ExpressionRunParameter("CurrentUserRoleCode", PanExpressionValueType.StringExpression, userRoleCode));
            this.Add(new ExpressionRunParameter("CurrentUserRoleID", PanExpressionValueType.NumberExpression, userRoleId));            
            this.Add(new ExpressionRunParameter("CurrentWindowRecordID", PanExpressionValueType.NumberExpression, currentRecordId));            
            this.Add(new ExpressionRunParameter("CurrentDocType", PanExpressionValueType.StringExpression, currentDocType));
            this.Add(new ExpressionRunParameter("CurrentDocStatus", PanExpressionValueType.StringExpression, currentDocStatus));
        }

        /// <summary>
        /// 是否包含参数名
        /// </summary>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        public bool Contains(string parameterName)
        {
            // Linear scan that stops at the first entry IsSame reports as matching; an empty
            // collection returns false. It takes a string, so it overloads
            // List.Contains(ExpressionRunParameter) rather than replacing it.
            foreach (ExpressionRunParameter p in this)
            {
                if (AlveLix.StringProecss.IsSame(p.ParameterName, parameterName, true))
                    return true;
            }
            return false;
        }
    }
}
