/*
 * Describes a filter as a condition string, the tables it reads and its left outer joins, each
 * stored verbatim as text, plus a list of parameter IDs. Params resolves those IDs through
 * GetElement with BelongTo and keeps only PanExpressionParam instances.
 */
using System.Collections.Specialized;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SelvaNo.Base
{
    /// <summary>
    /// 过滤条件
    /// </summary>
    public class PanFilter : PanElementBase
    {
        [XmlAttribute]
        public string Filter { get; set; } = "";

        [XmlArray("FromTables")]
        [XmlArrayItem("Table")]
        public StringCollection FromTables = new StringCollection();

        [XmlArray("LeftOuterJoins")]
        [XmlArrayItem("Join")]
        public StringCollection LeftOuterJoins = new StringCollection();

        [XmlArray("Params")]
        [XmlArrayItem("ID")]
        [JsonProperty(PropertyName = "Params")]
        public StringCollection _Params = new StringCollection();

        [XmlIgnore]
        [JsonIgnore]
        public PanExpressionParam[] Params
        {
            get { return PanElementList.Get<PanExpressionParam>(_Params, id => GetElement(id, BelongTo)); }
        }
    }
}
