/*
 * Process definition serialized as XML attributes and JSON. The procedure is stored as an ID
 * string in _Procedure and is resolved to a PanProcedure through PanRoleStructure each time
 * Procedure is read.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SelvaNo.Base
{
    /// <summary>
    /// 应用过程
    /// </summary>
    public class PanAppProcesses : PanElementBase
    {
        [XmlAttribute]
        public string Name { get; set; } = "";

        [XmlAttribute]
        public string Category { get; set; } = "";

        [XmlAttribute]
        public bool IsWorkFlow { get; set; } = false;

        [XmlAttribute("Procedure")]
        [JsonProperty(PropertyName = "Procedure")]
        public string _Procedure = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanProcedure Procedure
        {
            // The lookup runs on every read, and the as cast gives null when the lookup returns
            // null or an element that is not a PanProcedure.
            get { return PanRoleStructure.GetElement(_Procedure) as PanProcedure; }
        }
    }
}
