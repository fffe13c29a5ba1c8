/*
 * Base for settings given by an expression: an expression string, a filter ID and parameter IDs.
 * Filter and Params both resolve through GetElement scoped by BelongTo. PanDefault and
 * PanValueExpression inherit this shape without adding members.
 */
using System.Collections.Specialized;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SelvaNo.Base
{
    /// <summary>
    /// 表达式返回值（缺省值、值表达式等）
    /// </summary>
    public class PanReturnValue : PanElementBase
    {
        [XmlAttribute]
        public string Expression { get; set; } = "";

        [XmlAttribute("Filter")]
        [JsonProperty(PropertyName = "Filter")]
        public string _Filter = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanFilter Filter
        {
            get { return GetElement(_Filter, BelongTo) as PanFilter; }
        }

        [XmlArray("Params")]
        [XmlArrayItem("ID")]
        [JsonProperty(PropertyName = "Params")]
        public StringCollection _Params = new StringCollection();

        [XmlIgnore]
        [JsonIgnore]
        public PanExpressionParam[] Params
        {
            // Unresolved or mistyped IDs are dropped, so the array may be shorter than _Params.
            get { return PanElementList.Get<PanExpressionParam>(_Params, id => GetElement(id, BelongTo)); }
        }
    }
}
