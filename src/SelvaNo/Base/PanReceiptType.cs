/*
 * Describes a receipt type by name and description, linked by ID to a sheet definition and a sheet
 * window. The sheet resolves through PanCardStructure and the window through
 * PanOtherWindowStructure, each on every read. Either gives null when its ID does not name the
 * expected type.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SelvaNo.Base
{
    /// <summary>
    /// 单据类型
    /// </summary>
    public class PanReceiptType : PanElementBase
    {
        [XmlAttribute]
        public string Name { get; set; } = "";

        [XmlAttribute]
        public string Description { get; set; } = "";

        [XmlAttribute("Sheet")]
        [JsonProperty(PropertyName = "Sheet")]
        public string _Sheet = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanSheets Sheet
        {
            get { return PanCardStructure.GetElement(_Sheet) as PanSheets; }
        }

        [XmlAttribute("SheetWindow")]
        [JsonProperty(PropertyName = "SheetWindow")]
        public string _SheetWindow = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanSheetWindow SheetWindow
        {
            get { return PanOtherWindowStructure.GetElement(_SheetWindow) as PanSheetWindow; }
        }
    }
}
