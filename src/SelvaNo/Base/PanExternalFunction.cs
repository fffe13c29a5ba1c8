/*
 * Names an external function for a procedure by assembly, namespace, class and function, with a
 * flag for server-side functions. It is a plain value holder with no element ID and no lookups.
 */
using System.Xml.Serialization;

namespace SelvaNo.Base
{
    /// <summary>
    /// 过程调用的外部函数（类名即 Spring 对象名）
    /// </summary>
    public class PanExternalFunction
    {
        [XmlAttribute]
        public string DLLName { get; set; } = "";

        [XmlAttribute]
        public string Namespace { get; set; } = "";

        [XmlAttribute]
        public string ClassName { get; set; } = "";

        [XmlAttribute]
        public string FunctionName { get; set; } = "";

        [XmlAttribute]
        public bool IsServerFunction { get; set; }
    }
}
