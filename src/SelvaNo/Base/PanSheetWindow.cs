/*
 * Describes a sheet window by names, a divide flag and the ID of its main part window, which
 * resolves through GetElement with BelongTo.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SelvaNo.Base
{
    /// <summary>
    /// 单据窗体
    /// </summary>
    public class PanSheetWindow : PanElementBase, PanWindowInterface
    {
        [XmlAttribute]
        public string Name { get; set; } = "";

        [XmlAttribute]
        public string ShowName { get; set; } = "";

        [XmlAttribute]
        public string SheetName { get; set; } = "";

        [XmlAttribute]
        public bool Divide { get; set; } = false;

        [XmlAttribute("MainPartWindow")]
        [JsonProperty(PropertyName = "MainPartWindow")]
        public string _MainPartWindow = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanPartSheetWindow MainPartWindow
        {
            get { return GetElement(_MainPartWindow, BelongTo) as PanPartSheetWindow; }
        }

        /// <summary>
        /// 全部分单窗体（主分单窗体及其各级下级分单窗体，按顺序号）
        /// </summary>
        public List<PanPartSheetWindow> GetAllPartSheetWindow()
        {
            List<PanPartSheetWindow> all = new List<PanPartSheetWindow>();
            if (MainPartWindow != null)
            {
                all.Add(MainPartWindow);
            }
            // all grows while it is being read. Each pass appends the children of the entry at i,
            // so the loop visits the main window, then its children, then theirs, until no new
            // entries appear.
            for (int i = 0; i < all.Count; i++)
            {
                all.AddRange(all[i].PartWindows);
            }
            PanPartSheetWindow[] sorted = SelvaNo.PanOtherWindowStructure.SortPartSheetWindows(all.ToArray());
            // A null result from the sort becomes an empty list instead of null.
            return new List<PanPartSheetWindow>(sorted == null ? new PanPartSheetWindow[0] : sorted);
        }
    }
}
