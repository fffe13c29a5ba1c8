/*
 * Describes a tree by name and description and ties it to a card ID. Card resolves that ID through
 * PanCardStructure on each read and yields null when it is unresolved.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SelvaNo.Base
{
    /// <summary>
    /// 树
    /// </summary>
    public class PanTrees : PanElementBase
    {
        [XmlAttribute]
        public string Name { get; set; } = "";

        [XmlAttribute]
        public string Description { get; set; } = "";

        [XmlAttribute("Card")]
        [JsonProperty(PropertyName = "Card")]
        public string _Card = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanCard Card
        {
            get { return PanCardStructure.GetElement(_Card) as PanCard; }
        }
    }
}
