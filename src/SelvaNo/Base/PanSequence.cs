/*
 * A named sequence-number setting with no other data.
 */
using System.Xml.Serialization;

namespace SelvaNo.Base
{
    /// <summary>
    /// 字段序号（流水号）设置
    /// </summary>
    public class PanSequence : PanElementBase
    {
        [XmlAttribute]
        public string Name { get; set; } = "";
    }
}
