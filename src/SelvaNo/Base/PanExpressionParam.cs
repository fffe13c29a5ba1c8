/*
 * Holds one expression parameter: a type string, three parameter slots and a value type stored as
 * text.
 */
using System;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SelvaNo.Base
{
    /// <summary>
    /// 表达式参数
    /// </summary>
    public class PanExpressionParam : PanElementBase
    {
        [XmlAttribute]
        public string ParamType { get; set; } = "";

        [XmlAttribute]
        public string Param1 { get; set; } = "";

        [XmlAttribute]
        public decimal Param2 { get; set; } = 0;

        [XmlAttribute]
        public string Param3 { get; set; } = "";

        [XmlAttribute("ValueType")]
        [JsonProperty(PropertyName = "ValueType")]
        public string _ValueType = "String";

        [XmlIgnore]
        [JsonIgnore]
        public PanCardFieldType ValueType
        {
            // Parsed on every read, ignoring case. The stored text must name a PanCardFieldType
            // member; an empty or unknown value makes Enum.Parse throw ArgumentException.
            get { return (PanCardFieldType)Enum.Parse(typeof(PanCardFieldType), _ValueType, true); }
        }
    }
}
