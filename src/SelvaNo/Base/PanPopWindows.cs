/*
 * A pop-up window entry with only a name and a display name, exposed through PanWindowInterface.
 */
using System.Xml.Serialization;

namespace SelvaNo.Base
{
    /// <summary>
    /// 弹出窗体
    /// </summary>
    public class PanPopWindows : PanElementBase, PanWindowInterface
    {
        [XmlAttribute]
        public string Name { get; set; } = "";

        [XmlAttribute]
        public string ShowName { get; set; } = "";
    }
}
