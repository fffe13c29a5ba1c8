/*
 * Holds, as XML attributes, the clause texts of one SQL query and the name of the data source it
 * fills, plus row-padding settings and lists of required parameters, optional parameters with
 * their companions, and typed result fields. The classes carry data only; nothing here builds or
 * runs the query.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelvaNoReportDescription
{
    /// <summary>
    /// 报表查询：生成一个数据源表
    /// </summary>
    public class Query
    {
        [XmlAttribute]
        public string DataSourceName = "";

        /// <summary>
        /// Clause texts default to empty strings, so an absent attribute reads as empty rather than
        /// null.
        /// </summary>
        [XmlAttribute]
        public string Select = "";

        [XmlAttribute]
        public string From = "";

        [XmlAttribute]
        public string Where = "";

        [XmlAttribute]
        public string GroupBy = "";

        [XmlAttribute]
        public string OrderBy = "";

        /// <summary>
        /// 不足此行数时补空行
        /// </summary>
        [XmlAttribute]
        public int FillToRowCount;

        /// <summary>
        /// 行数补足为此数的倍数
        /// </summary>
        [XmlAttribute]
        public int MultipledFixedRowCount;

        /// <summary>
        /// Each list is written as repeated elements directly under Query, with no wrapper element.
        /// </summary>
        [XmlElement("Table")]
        public List<string> Tables = new List<string>();

        [XmlElement("MustParameter")]
        public List<MustParameter> MustParameters = new List<MustParameter>();

        [XmlElement("QueryParameter")]
        public List<QueryParameter> QueryParameters = new List<QueryParameter>();

        [XmlElement("Field")]
        public List<QueryFiled> Fields = new List<QueryFiled>();
    }

    /// <summary>
    /// 查询必须绑定的参数
    /// </summary>
    public class MustParameter
    {
        [XmlAttribute]
        public string MustName = "";
    }

    /// <summary>
    /// 有值时才加入条件的查询参数
    /// </summary>
    public class QueryParameter
    {
        [XmlAttribute]
        public string QueryName = "";

        [XmlAttribute]
        public string SqlPart = "";

        /// <summary>
        /// Related parameters are nested inside their own QueryParameter element.
        /// </summary>
        [XmlElement("RelatedParameter")]
        public List<RelatedParameter> RelatedParameters = new List<RelatedParameter>();
    }

    /// <summary>
    /// 随查询参数一同绑定的参数
    /// </summary>
    public class RelatedParameter
    {
        [XmlAttribute]
        public string RelatedName = "";
    }

    /// <summary>
    /// 查询字段，ValueType为BoolExpression时转为布尔列
    /// </summary>
    public class QueryFiled
    {
        [XmlAttribute]
        public string FieldName = "";

        [XmlAttribute]
        public string ValueType = "";
    }
}
