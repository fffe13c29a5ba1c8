/*
 * Describes one part window of a sheet window: a name, a sort sequence, a card window ID and the
 * IDs of its child part windows. IsMainPart depends on Parent, so it is true only for a part
 * placed directly under a PanSheetWindow. Card reads through the resolved card window and is null
 * when that window is missing.
 */
using System.Collections.Specialized;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SelvaNo.Base
{
    /// <summary>
    /// 分单窗体
    /// </summary>
    public class PanPartSheetWindow : PanElementBase
    {
        [XmlAttribute]
        public string Name { get; set; } = "";

        [XmlAttribute]
        public int Sequence { get; set; } = 0;

        /// <summary>
        /// 是否主分单窗体（直接属于单据窗体）
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public bool IsMainPart
        {
            get { return Parent is PanSheetWindow; }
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

        [XmlArray("PartWindows")]
        [XmlArrayItem("ID")]
        [JsonProperty(PropertyName = "PartWindows")]
        public StringCollection _PartWindows = new StringCollection();

        [XmlIgnore]
        [JsonIgnore]
        public PanPartSheetWindow[] PartWindows
        {
            // Children resolve through GetElement with BelongTo.
            // PanSheetWindow.GetAllPartSheetWindow walks these lists to collect every level.
            get { return PanElementList.Get<PanPartSheetWindow>(_PartWindows, id => GetElement(id, BelongTo)); }
        }

        [XmlIgnore]
        [JsonIgnore]
        public PanCard Card
        {
            get { return CardWindow == null ? null : CardWindow.Card; }
        }
    }
}
