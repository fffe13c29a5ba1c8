/*
 * A list of FieldToValue entries tagged with a table name, which, like field names, goes through
 * ReplaceSpecialChar in both the constructor and the setter.
 */
using System.Collections.Generic;

namespace PanSchemaSimpleExpression
{
    public class FieldToValueCollection : List<FieldToValue>
    {
        private string _TableName = "";

        public string TableName
        {
            get { return _TableName; }
            set { _TableName = PanExpressionDataSet.ReplaceSpecialChar(value); }
        }

        public FieldToValueCollection(string tableName)
        {
            _TableName = PanExpressionDataSet.ReplaceSpecialChar(tableName);
        }
    }
}
