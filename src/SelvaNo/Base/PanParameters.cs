/*
 * Describes a procedure parameter: name, type text, length, decimal places, a value and flags,
 * plus IDs linking it to another parameter, a card window, a tree window and a card. Each link
 * resolves on read through the global structure for its target type: PanRoleStructure for the
 * sibling parameter, PanCardWindowStructure for the card window, PanOtherWindowStructure for the
 * tree window and PanCardStructure for the card. No lookup uses BelongTo, and an unresolved or
 * mistyped ID gives null.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SelvaNo.Base
{
    /// <summary>
    /// 过程参数
    /// </summary>
    public class PanParameters : PanElementBase
    {
        [XmlAttribute]
        public string Name { get; set; } = "";

        [XmlAttribute]
        public string Type { get; set; } = "";

        [XmlAttribute]
        public int Length { get; set; } = 0;

        [XmlAttribute]
        public int Decimal { get; set; } = 0;

        [XmlAttribute]
        public string Value { get; set; } = "";

        [XmlAttribute("SameGroupParameter")]
        [JsonProperty(PropertyName = "SameGroupParameter")]
        public string _SameGroupParameter = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanParameters SameGroupParameter
        {
            // Resolves through the same PanRoleStructure that PanProcedure uses for its parameter
            // lists.
            get { return PanRoleStructure.GetElement(_SameGroupParameter) as PanParameters; }
        }

        [XmlAttribute("CardWindow")]
        [JsonProperty(PropertyName = "CardWindow")]
        public string _CardWindow = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanCardWindow CardWindow
        {
            get { return PanCardWindowStructure.GetElement(_CardWindow) as PanCardWindow; }
        }

        [XmlAttribute("TreeWindow")]
        [JsonProperty(PropertyName = "TreeWindow")]
        public string _TreeWindow = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanTreeWindow TreeWindow
        {
            get { return PanOtherWindowStructure.GetElement(_TreeWindow) as PanTreeWindow; }
        }

        [XmlAttribute("Card")]
        [JsonProperty(PropertyName = "Card")]
        public string _Card = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanCard Card
        {
            get { return PanCardStructure.GetElement(_Card) as PanCard; }
        }

        [XmlAttribute]
        public string FieldName { get; set; } = "";

        [XmlAttribute]
        public bool IsThreeState { get; set; } = false;

        [XmlAttribute]
        public bool MultiValue { get; set; } = false;
    }
}
