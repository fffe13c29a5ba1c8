/*
 * Describes a tree window: names, a tree ID resolved through the global PanCardStructure, and
 * node-form IDs resolved through GetElement scoped by BelongTo. Both are looked up on each read.
 * The tree is null when its ID does not name a PanTrees, and node forms of another type are
 * dropped.
 */
using System.Collections.Specialized;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SelvaNo.Base
{
    /// <summary>
    /// 树窗体
    /// </summary>
    public class PanTreeWindow : PanElementBase, PanWindowInterface
    {
        [XmlAttribute]
        public string Name { get; set; } = "";

        [XmlAttribute]
        public string ShowName { get; set; } = "";

        [XmlAttribute("Tree")]
        [JsonProperty(PropertyName = "Tree")]
        public string _Tree = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanTrees Tree
        {
            get { return PanCardStructure.GetElement(_Tree) as PanTrees; }
        }

        [XmlArray("NodeForms")]
        [XmlArrayItem("ID")]
        [JsonProperty(PropertyName = "NodeForms")]
        public StringCollection _NodeForms = new StringCollection();

        [XmlIgnore]
        [JsonIgnore]
        public PanNodeForms[] NodeForms
        {
            get { return PanElementList.Get<PanNodeForms>(_NodeForms, id => GetElement(id, BelongTo)); }
        }
    }
}
