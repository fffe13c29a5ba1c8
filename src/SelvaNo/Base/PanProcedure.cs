/*
 * Describes a procedure: its name, type, external function, and lists of input and output
 * parameter IDs. Both lists resolve through PanRoleStructure.GetElement directly, not through
 * BelongTo. They keep stored order and drop IDs that are not PanParameters.
 */
using System.Collections.Specialized;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SelvaNo.Base
{
    /// <summary>
    /// 过程
    /// </summary>
    public class PanProcedure : PanElementBase
    {
        [XmlAttribute]
        public string Name { get; set; } = "";

        [XmlAttribute]
        public ProcedureType Type { get; set; }

        /// <summary>
        /// Has no XmlAttribute, so it serializes as a nested element; it starts as an empty
        /// instance rather than null.
        /// </summary>
        public PanExternalFunction ExternalFunction = new PanExternalFunction();

        [XmlArray("InputParameters")]
        [XmlArrayItem("ID")]
        [JsonProperty(PropertyName = "InputParameters")]
        public StringCollection _InputParameters = new StringCollection();

        [XmlIgnore]
        [JsonIgnore]
        public PanParameters[] InputParameters
        {
            get { return PanElementList.Get<PanParameters>(_InputParameters, PanRoleStructure.GetElement); }
        }

        [XmlArray("OutputParameters")]
        [XmlArrayItem("ID")]
        [JsonProperty(PropertyName = "OutputParameters")]
        public StringCollection _OutputParameters = new StringCollection();

        [XmlIgnore]
        [JsonIgnore]
        public PanParameters[] OutputParameters
        {
            get { return PanElementList.Get<PanParameters>(_OutputParameters, PanRoleStructure.GetElement); }
        }
    }
}
