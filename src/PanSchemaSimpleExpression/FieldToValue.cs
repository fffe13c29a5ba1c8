/*
 * A named, typed value for one field, whose name passes through
 * PanExpressionDataSet.ReplaceSpecialChar both on construction and on every later set, so the
 * stored name is always the substituted form.
 */
using System;

namespace PanSchemaSimpleExpression
{
    public class FieldToValue
    {
        private string _Name = "";

        public string Name
        {
            get { return _Name; }
            set { _Name =PanExpressionDataSet.ReplaceSpecialChar(value); }
        }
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
        public FieldToValue(string name, PanExpressionValueType valueType, object value)
        {
            // The name must be non-null whenever special characters are configured, because
            // ReplaceSpecialChar calls Replace on it.
            _Name = PanExpressionDataSet.ReplaceSpecialChar(name);
            _ValueType = valueType;
            _Value = value;
        }
    }
}
