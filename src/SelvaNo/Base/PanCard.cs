/*
 * Card definition whose XML and JSON forms store references as ID strings. The public underscore
 * fields are what gets serialized, and the matching ignored properties resolve those IDs through
 * PanCardStructure on every read. HasEncryptField and GetFieldByName both walk CardFields, so each
 * call rebuilds that array from _CardFields.
 */
using System;
using System.Collections.Specialized;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SelvaNo.Base
{
    /// <summary>
    /// 卡片
    /// </summary>
    public class PanCard : PanElementBase
    {
        [XmlAttribute]
        public string Name { get; set; } = "";

        [XmlAttribute]
        public string Description { get; set; } = "";

        [XmlAttribute("IdField")]
        [JsonProperty(PropertyName = "IdField")]
        public string _IdField = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanCardField IdField
        {
            // The as cast gives null when the lookup returns null or an element that is not a
            // PanCardField.
            get { return PanCardStructure.GetElement(_IdField) as PanCardField; }
        }

        /// <summary>
        /// In XML each ID becomes an ID child of a CardFields element, and JSON uses the name
        /// CardFields for the same list.
        /// </summary>
        [XmlArray("CardFields")]
        [XmlArrayItem("ID")]
        [JsonProperty(PropertyName = "CardFields")]
        public StringCollection _CardFields = new StringCollection();

        [XmlIgnore]
        [JsonIgnore]
        public PanCardField[] CardFields
        {
            get { return PanElementList.Get<PanCardField>(_CardFields, PanCardStructure.GetElement); }
        }

        [XmlAttribute("Select")]
        [JsonProperty(PropertyName = "Select")]
        public string _Select = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanSelect Select
        {
            get { return PanCardStructure.GetElement(_Select) as PanSelect; }
        }

        [XmlArray("SumFields")]
        [XmlArrayItem("ID")]
        [JsonProperty(PropertyName = "SumFields")]
        public StringCollection _SumFields = new StringCollection();

        [XmlIgnore]
        [JsonIgnore]
        public PanCardField[] SumFields
        {
            get { return PanElementList.Get<PanCardField>(_SumFields, PanCardStructure.GetElement); }
        }

        [XmlAttribute]
        public bool AreThereAttch { get; set; } = false;

        [XmlIgnore]
        [JsonIgnore]
        public bool HasEncryptField
        {
            get
            {
                // Reads CardFields once and stops at the first field with DoesEncrypt set; a card
                // with no fields gives false.
                foreach (PanCardField field in CardFields)
                {
                    if (field.DoesEncrypt)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// 按字段名（不区分大小写）取字段
        /// </summary>
        public PanCardField GetFieldByName(string fieldName)
        {
            foreach (PanCardField field in CardFields)
            {
                // Only the argument is trimmed, not field.Name, so " amount " matches a field
                // named Amount but not one named " Amount". A null argument matches only a field
                // whose Name is null, and when names repeat the first match wins.
                if (string.Equals(field.Name, fieldName == null ? null : fieldName.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return field;
                }
            }
            return null;
        }
    }
}
