/*
 * Describes a value source as a card ID plus a select, a filter and sort fields. The card resolves
 * through the global PanCardStructure, while Select and Filter resolve through GetElement scoped
 * by BelongTo. OrderByField is plain text serialized as Field items.
 */
using System.Collections.Specialized;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SelvaNo.Base
{
    /// <summary>
    /// 字段值域
    /// </summary>
    public class PanValueSet : PanElementBase
    {
        [XmlAttribute("Card")]
        [JsonProperty(PropertyName = "Card")]
        public string _Card = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanCard Card
        {
            get { return PanCardStructure.GetElement(_Card) as PanCard; }
        }

        [XmlAttribute("Select")]
        [JsonProperty(PropertyName = "Select")]
        public string _Select = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanSelect Select
        {
            get { return GetElement(_Select, BelongTo) as PanSelect; }
        }

        [XmlAttribute("Filter")]
        [JsonProperty(PropertyName = "Filter")]
        public string _Filter = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanFilter Filter
        {
            get { return GetElement(_Filter, BelongTo) as PanFilter; }
        }

        [XmlArray("OrderByField")]
        [XmlArrayItem("Field")]
        public StringCollection OrderByField = new StringCollection();
    }
}
