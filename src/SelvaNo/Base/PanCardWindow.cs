/*
 * Describes a card window as serializable metadata: plain attributes plus string IDs that point at
 * a card, display units and display-unit groups. Each ID is kept in an underscore field that XML
 * and JSON write out. The matching typed property resolves that ID on every read: the card through
 * PanCardStructure, and the units and groups through GetElement with BelongTo via PanElementList.
 * Both GetDispUnit overloads scan the resolved DispUnits in stored order and return the first
 * match, or null.
 */
using System;
using System.Collections.Specialized;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SelvaNo.Base
{
    /// <summary>
    /// 卡片窗体
    /// </summary>
    public class PanCardWindow : PanElementBase
    {
        [XmlAttribute]
        public string Name { get; set; } = "";

        [XmlAttribute]
        public string Code { get; set; } = "";

        [XmlAttribute]
        public string Description { get; set; } = "";

        [XmlAttribute]
        public string ShowName { get; set; } = "";

        [XmlAttribute("Card")]
        [JsonProperty(PropertyName = "Card")]
        public string _Card = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanCard Card
        {
            // Resolved on each access; an ID that is missing or names an element of another type
            // yields null because of the as cast.
            get { return PanCardStructure.GetElement(_Card) as PanCard; }
        }

        [XmlArray("DispUnits")]
        [XmlArrayItem("ID")]
        [JsonProperty(PropertyName = "DispUnits")]
        public StringCollection _DispUnits = new StringCollection();

        [XmlIgnore]
        [JsonIgnore]
        public PanDispUnit[] DispUnits
        {
            // Builds a new array on every read. IDs whose element is not a PanDispUnit are
            // dropped, so the array can be shorter than _DispUnits.
            get { return PanElementList.Get<PanDispUnit>(_DispUnits, id => GetElement(id, BelongTo)); }
        }

        [XmlArray("DispUnitGroups")]
        [XmlArrayItem("ID")]
        [JsonProperty(PropertyName = "DispUnitGroups")]
        public StringCollection _DispUnitGroups = new StringCollection();

        [XmlIgnore]
        [JsonIgnore]
        public PanDispUnitGroup[] DispUnitGroups
        {
            get { return PanElementList.Get<PanDispUnitGroup>(_DispUnitGroups, id => GetElement(id, BelongTo)); }
        }

        [XmlArray("OrderByField")]
        [XmlArrayItem("Field")]
        public StringCollection OrderByField = new StringCollection();

        /// <summary>
        /// 显示该字段的显示单元
        /// </summary>
        public PanDispUnit GetDispUnit(PanCardField field)
        {
            foreach (PanDispUnit unit in DispUnits)
            {
                if (unit.CardField == field)
                {
                    return unit;
                }
            }
            return null;
        }

        /// <summary>
        /// 按名称取显示单元
        /// </summary>
        public PanDispUnit GetDispUnit(string name, bool ignoreCase)
        {
            foreach (PanDispUnit unit in DispUnits)
            {
                // With ignoreCase the comparison is ordinal and case-insensitive; otherwise it is
                // exact ordinal, so "Code" and "code" do not match.
                if (string.Equals(unit.Name, name, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
                {
                    return unit;
                }
            }
            return null;
        }
    }
}
