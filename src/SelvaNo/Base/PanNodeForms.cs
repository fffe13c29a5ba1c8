/*
 * Links a tree-window node to a card window, a display unit, a select and a filter by stored IDs.
 * The card window and the display unit resolve through the global PanCardWindowStructure, while
 * Select and Filter resolve through GetElement scoped by BelongTo.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SelvaNo.Base
{
    /// <summary>
    /// 树节点窗体
    /// </summary>
    public class PanNodeForms : PanElementBase
    {
        [XmlAttribute("CardWindow")]
        [JsonProperty(PropertyName = "CardWindow")]
        public string _CardWindow = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanCardWindow CardWindow
        {
            get { return PanCardWindowStructure.GetElement(_CardWindow) as PanCardWindow; }
        }

        [XmlAttribute("DispUnit")]
        [JsonProperty(PropertyName = "DispUnit")]
        public string _DispUnit = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanDispUnit DispUnit
        {
            // Looked up in PanCardWindowStructure, the same structure CardWindow uses. It is null
            // when the ID resolves to anything other than a PanDispUnit.
            get { return PanCardWindowStructure.GetElement(_DispUnit) as PanDispUnit; }
        }

        [XmlAttribute("Select")]
        [JsonProperty(PropertyName = "Select")]
        public string _Select = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanSelect Select
        {
            // Like Filter below, this is recomputed on each read, so it reflects any change to the
            // stored ID.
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
    }
}
