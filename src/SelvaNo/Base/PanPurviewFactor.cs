/*
 * Names a data-permission factor and ties it to one card and one card field by ID. Both resolve
 * through PanCardStructure on each read and give null for a missing or mistyped ID.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SelvaNo.Base
{
    /// <summary>
    /// 数据权限因素
    /// </summary>
    public class PanPurviewFactor : PanElementBase
    {
        [XmlAttribute]
        public string Name { get; set; } = "";

        [XmlAttribute("Cards")]
        [JsonProperty(PropertyName = "Cards")]
        public string _Cards = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanCard Cards
        {
            get { return PanCardStructure.GetElement(_Cards) as PanCard; }
        }

        [XmlAttribute("CardField")]
        [JsonProperty(PropertyName = "CardField")]
        public string _CardField = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanCardField CardField
        {
            get { return PanCardStructure.GetElement(_CardField) as PanCardField; }
        }
    }
}
