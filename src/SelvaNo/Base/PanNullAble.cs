/*
 * Stores an expression string and parameter IDs, with the same shape as PanReadOnly and
 * PanDispCondition. Params resolves them through GetElement with BelongTo and skips anything that
 * is not a PanExpressionParam.
 */
using System.Collections.Specialized;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SelvaNo.Base
{
    /// <summary>
    /// 可空条件
    /// </summary>
    public class PanNullAble : PanElementBase
    {
        [XmlAttribute]
        public string Expression { get; set; } = "";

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
