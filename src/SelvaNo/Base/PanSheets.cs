/*
 * Describes a sheet as a name, a description and a list of part-sheet IDs resolved through
 * PanCardStructure. GetMainPartSheet returns the first part in stored order whose parent does not
 * resolve. It returns null when every part has a parent or the list is empty.
 */
using System.Collections.Specialized;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SelvaNo.Base
{
    /// <summary>
    /// 单据（由主从分单构成）
    /// </summary>
    public class PanSheets : PanElementBase
    {
        [XmlAttribute]
        public string Name { get; set; } = "";

        [XmlAttribute]
        public string Description { get; set; } = "";

        [XmlArray("PartSheets")]
        [XmlArrayItem("ID")]
        [JsonProperty(PropertyName = "PartSheets")]
        public StringCollection _PartSheets = new StringCollection();

        [XmlIgnore]
        [JsonIgnore]
        public PanPartSheets[] PartSheets
        {
            get { return PanElementList.Get<PanPartSheets>(_PartSheets, PanCardStructure.GetElement); }
        }

        /// <summary>
        /// 主分单（没有上级分单的分单）
        /// </summary>
        public PanPartSheets GetMainPartSheet()
        {
            foreach (PanPartSheets part in PartSheets)
            {
                if (part.ParentPartSheet == null)
                {
                    return part;
                }
            }
            return null;
        }
    }
}
