/*
 * A plain ID and name pair for a menu item, serialized as XML attributes.
 */
using System.Xml.Serialization;

namespace SelvaNo.Base
{
    /// <summary>
    /// 菜单项
    /// </summary>
    public class PanMenuItem
    {
        [XmlAttribute]
        public string ID { get; set; } = "";

        [XmlAttribute]
        public string Name { get; set; } = "";
    }
}
