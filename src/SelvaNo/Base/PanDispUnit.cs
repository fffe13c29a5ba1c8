/*
 * Describes one display unit: a name, a column width and grid flags, plus two stored IDs.
 * CardField resolves its ID through the global PanCardStructure, while Default resolves through
 * GetElement scoped by BelongTo. Both are looked up on every read and give null when the ID does
 * not resolve to the expected type.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SelvaNo.Base
{
    /// <summary>
    /// 显示单元
    /// </summary>
    public class PanDispUnit : PanElementBase
    {
        [XmlAttribute]
        public string Name { get; set; } = "";

        [XmlAttribute("CardField")]
        [JsonProperty(PropertyName = "CardField")]
        public string _CardField = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanCardField CardField
        {
            get { return PanCardStructure.GetElement(_CardField) as PanCardField; }
        }

        /// <summary>
        /// Stays 0 when the attribute is absent.
        /// </summary>
        [XmlAttribute]
        public int WidthOfColumn { get; set; } = 0;

        [XmlAttribute]
        public bool HideInGrid { get; set; } = false;

        [XmlAttribute]
        public bool AlwaysHidden { get; set; } = false;

        [XmlAttribute]
        public bool DoesAddUp { get; set; } = false;

        [XmlAttribute]
        public bool UseDataPurview { get; set; } = false;

        [XmlAttribute("Default")]
        [JsonProperty(PropertyName = "Default")]
        public string _Default = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanDefault Default
        {
            get { return GetElement(_Default, BelongTo) as PanDefault; }
        }
    }
}
