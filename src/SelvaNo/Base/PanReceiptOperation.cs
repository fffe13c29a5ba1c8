/*
 * Pairs a receipt type, stored as an ID and resolved through PanRoleStructure, with an operation
 * kind. PanExecutive holds one of these as a nested element. When unset, ReceiptOperation is
 * Preparation.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SelvaNo.Base
{
    /// <summary>
    /// 单据操作（执行程序打开单据的方式）
    /// </summary>
    public class PanReceiptOperation
    {
        [XmlAttribute("ReceiptType")]
        [JsonProperty(PropertyName = "ReceiptType")]
        public string _ReceiptType = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanReceiptType ReceiptType
        {
            get { return PanRoleStructure.GetElement(_ReceiptType) as PanReceiptType; }
        }

        [XmlAttribute]
        public PanReceiptOperationType ReceiptOperation { get; set; }
    }
}
