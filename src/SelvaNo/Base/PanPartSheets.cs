/*
 * Describes one part of a sheet, tied to a card and optionally to a parent part by ID, so the
 * parts of a sheet form a hierarchy. ParentPartSheet resolves through PanCardStructure.
 * GetChildPartSheets looks the other way: it scans the owning PanSheets' parts and keeps those
 * whose parent resolves to this instance.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SelvaNo.Base
{
    /// <summary>
    /// 分单
    /// </summary>
    public class PanPartSheets : PanElementBase
    {
        [XmlAttribute]
        public string Name { get; set; } = "";

        [XmlAttribute("Card")]
        [JsonProperty(PropertyName = "Card")]
        public string _Card = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanCard Card
        {
            get { return PanCardStructure.GetElement(_Card) as PanCard; }
        }

        [XmlAttribute("ParentPartSheet")]
        [JsonProperty(PropertyName = "ParentPartSheet")]
        public string _ParentPartSheet = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanPartSheets ParentPartSheet
        {
            get { return PanCardStructure.GetElement(_ParentPartSheet) as PanPartSheets; }
        }

        [XmlAttribute]
        public bool IsAssociateBySql { get; set; } = false;

        /// <summary>
        /// 下级分单
        /// </summary>
        public List<PanPartSheets> GetChildPartSheets()
        {
            List<PanPartSheets> result = new List<PanPartSheets>();
            // When Parent is not a PanSheets, the method returns an empty list.
            PanSheets sheet = Parent as PanSheets;
            if (sheet != null)
            {
                foreach (PanPartSheets part in sheet.PartSheets)
                {
                    // Each part's parent is resolved again here, so a full scan performs one
                    // lookup per part.
                    if (part.ParentPartSheet == this)
                    {
                        result.Add(part);
                    }
                }
            }
            return result;
        }
    }
}
