/*
 * Groups display units into lines. The group keeps only line IDs, and DispUnitLines resolves them
 * through GetElement with BelongTo on each read, dropping any ID that does not name a
 * PanDispUnitLine.
 */
using System.Collections.Specialized;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SelvaNo.Base
{
    /// <summary>
    /// 显示单元组
    /// </summary>
    public class PanDispUnitGroup : PanElementBase
    {
        [XmlAttribute]
        public string Name { get; set; } = "";

        [XmlArray("DispUnitLines")]
        [XmlArrayItem("ID")]
        [JsonProperty(PropertyName = "DispUnitLines")]
        public StringCollection _DispUnitLines = new StringCollection();

        [XmlIgnore]
        [JsonIgnore]
        public PanDispUnitLine[] DispUnitLines
        {
            get { return PanElementList.Get<PanDispUnitLine>(_DispUnitLines, id => GetElement(id, BelongTo)); }
        }
    }
}
