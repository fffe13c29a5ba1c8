/*
 * Describes an executable entry with an event type, stored IDs for application processes, a card
 * window, a sheet window and a tree window, plus a report name and a nested receipt operation.
 * Each ID resolves through its own global structure: processes through PanRoleStructure, card
 * windows through PanCardWindowStructure, and sheet and tree windows through
 * PanOtherWindowStructure. None of these lookups uses BelongTo. A missing or wrongly typed element
 * yields null.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SelvaNo.Base
{
    /// <summary>
    /// 执行程序
    /// </summary>
    public class PanExecutive : PanElementBase
    {
        [XmlAttribute]
        public string Name { get; set; } = "";

        /// <summary>
        /// When unset, the value is 0, which is AppProcesses.
        /// </summary>
        [XmlAttribute]
        public PanExecutiveEventType ExecutiveEvent { get; set; }

        [XmlAttribute("AppProcesses")]
        [JsonProperty(PropertyName = "AppProcesses")]
        public string _AppProcesses = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanAppProcesses AppProcesses
        {
            get { return PanRoleStructure.GetElement(_AppProcesses) as PanAppProcesses; }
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

        [XmlAttribute("SheetWindow")]
        [JsonProperty(PropertyName = "SheetWindow")]
        public string _SheetWindow = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanSheetWindow SheetWindow
        {
            get { return PanOtherWindowStructure.GetElement(_SheetWindow) as PanSheetWindow; }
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

        [XmlAttribute]
        public string ReportName { get; set; } = "";

        /// <summary>
        /// Has no XmlAttribute, so XmlSerializer writes it as a child element; it starts as an
        /// empty instance rather than null.
        /// </summary>
        public PanReceiptOperation ReceiptOperation = new PanReceiptOperation();
    }
}
