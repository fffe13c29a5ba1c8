/*
 * Holds a line of display units by their IDs. DispUnits resolves them in stored order through
 * GetElement with BelongTo, skipping IDs that do not resolve to a PanDispUnit.
 */
using System.Collections.Specialized;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SelvaNo.Base
{
    /// <summary>
    /// 显示单元行
    /// </summary>
    public class PanDispUnitLine : PanElementBase
    {
        [XmlArray("DispUnits")]
        [XmlArrayItem("ID")]
        [JsonProperty(PropertyName = "DispUnits")]
        public StringCollection _DispUnits = new StringCollection();

        [XmlIgnore]
        [JsonIgnore]
        public PanDispUnit[] DispUnits
        {
            get { return PanElementList.Get<PanDispUnit>(_DispUnits, id => GetElement(id, BelongTo)); }
        }
    }
}
