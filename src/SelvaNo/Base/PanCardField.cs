/*
 * Field definition in two layers. The public underscore fields and auto-properties are what XML
 * and JSON carry. The ignored properties turn those strings into objects on every read, parsing
 * Type and DBFieldType as PanCardFieldType and resolving references through PanCardStructure. The
 * two group methods use DependentGroup and the parent card's CardFields to find the fields that
 * share a main field.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SelvaNo.Base
{
    /// <summary>
    /// 卡片字段
    /// </summary>
    public class PanCardField : PanElementBase
    {
        [XmlAttribute]
        public string Name { get; set; } = "";

        [XmlAttribute]
        public string Description { get; set; } = "";

        [XmlAttribute("Type")]
        [JsonProperty(PropertyName = "Type")]
        public string _Type = "String";

        [XmlIgnore]
        [JsonIgnore]
        public PanCardFieldType Type
        {
            // Parsed on every read, ignoring case, so "decimal" matches the Decimal alias and
            // gives Size. A name that is not in the enum makes Enum.Parse throw ArgumentException,
            // and a null _Type throws ArgumentNullException.
            get { return (PanCardFieldType)Enum.Parse(typeof(PanCardFieldType), _Type, true); }
        }

        [XmlAttribute]
        public string DBFieldName { get; set; } = "";

        [XmlAttribute]
        public bool DBTrueField { get; set; } = true;

        [XmlAttribute]
        public bool DoesEncrypt { get; set; } = false;

        [XmlAttribute]
        public bool IsRecordId { get; set; } = false;

        [XmlAttribute]
        public bool IsQueryWord { get; set; } = false;

        [XmlAttribute]
        public int Length { get; set; } = 0;

        /// <summary>
        /// Within this class the simple name Decimal means this int property, not System.Decimal,
        /// and the Nullable property below hides System.Nullable in the same way.
        /// </summary>
        [XmlAttribute]
        public int Decimal { get; set; } = 0;

        [XmlAttribute]
        public string LowerMoneyNumber { get; set; } = "";

        [XmlAttribute]
        public bool Nullable { get; set; } = true;

        [XmlAttribute]
        public string Brief { get; set; } = "";

        /// <summary>
        /// The public field carries the value for XML and JSON, and the property below only reads
        /// it, so the value can be set only through the field.
        /// </summary>
        [XmlAttribute("UseDataPurview")]
        [JsonProperty(PropertyName = "UseDataPurview")]
        public bool _UseDataPurview = false;

        [XmlIgnore]
        [JsonIgnore]
        public bool UseDataPurview
        {
            get { return _UseDataPurview; }
        }

        [XmlAttribute("DBFieldType")]
        [JsonProperty(PropertyName = "DBFieldType")]
        public string _DBFieldType = "";

        /// <summary>
        /// 数据库字段类型；未单独设置时同字段类型
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public PanCardFieldType DBFieldType
        {
            // Falls back to Type when _DBFieldType is empty. With _Type "Integer", an empty
            // _DBFieldType gives Integer, while "BIGINT" gives LongInteger. A null _DBFieldType
            // throws on .Length.
            get { return _DBFieldType.Length == 0 ? Type : (PanCardFieldType)Enum.Parse(typeof(PanCardFieldType), _DBFieldType, true); }
        }

        [XmlAttribute("DependentField")]
        [JsonProperty(PropertyName = "DependentField")]
        public string _DependentField = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanCardField DependentField
        {
            // Like the other reference properties below, this resolves the stored ID on each read,
            // and the as cast gives null when the lookup returns null or an element of another
            // type.
            get { return PanCardStructure.GetElement(_DependentField) as PanCardField; }
        }

        [XmlAttribute("DependentGroup")]
        [JsonProperty(PropertyName = "DependentGroup")]
        public string _DependentGroup = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanCardField DependentGroup
        {
            get { return PanCardStructure.GetElement(_DependentGroup) as PanCardField; }
        }

        [XmlAttribute("ValueSet")]
        [JsonProperty(PropertyName = "ValueSet")]
        public string _ValueSet = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanValueSet ValueSet
        {
            get { return PanCardStructure.GetElement(_ValueSet) as PanValueSet; }
        }

        [XmlAttribute("Default")]
        [JsonProperty(PropertyName = "Default")]
        public string _Default = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanDefault Default
        {
            get { return PanCardStructure.GetElement(_Default) as PanDefault; }
        }

        [XmlAttribute("ValueExpression")]
        [JsonProperty(PropertyName = "ValueExpression")]
        public string _ValueExpression = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanValueExpression ValueExpression
        {
            get { return PanCardStructure.GetElement(_ValueExpression) as PanValueExpression; }
        }

        [XmlAttribute("UpperLimit")]
        [JsonProperty(PropertyName = "UpperLimit")]
        public string _UpperLimit = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanReturnValue UpperLimit
        {
            // UpperLimit and LowerLimit resolve to PanReturnValue, not to a field.
            get { return PanCardStructure.GetElement(_UpperLimit) as PanReturnValue; }
        }

        [XmlAttribute("LowerLimit")]
        [JsonProperty(PropertyName = "LowerLimit")]
        public string _LowerLimit = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanReturnValue LowerLimit
        {
            get { return PanCardStructure.GetElement(_LowerLimit) as PanReturnValue; }
        }

        [XmlAttribute("Sequence")]
        [JsonProperty(PropertyName = "Sequence")]
        public string _Sequence = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanSequence Sequence
        {
            get { return PanCardStructure.GetElement(_Sequence) as PanSequence; }
        }

        [XmlAttribute("SumToField")]
        [JsonProperty(PropertyName = "SumToField")]
        public string _SumToField = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanCardField SumToField
        {
            get { return PanCardStructure.GetElement(_SumToField) as PanCardField; }
        }

        /// <summary>
        /// 依赖组的主字段（组内字段共用主字段的 _xID 列）；不在组内时为自身
        /// </summary>
        public PanCardField GetDependentGroupMainField()
        {
            // Only one level is followed. If field A's _DependentGroup points at B, this returns B
            // even when B has its own DependentGroup; B with none returns itself.
            PanCardField main = DependentGroup;
            return main == null ? this : main;
        }

        /// <summary>
        /// 同一依赖组内的字段
        /// </summary>
        public List<PanCardField> GetSameGroupFieldList()
        {
            List<PanCardField> result = new List<PanCardField>();
            PanCardField main = GetDependentGroupMainField();
            // If Parent is not a PanCard, the method returns an empty list.
            PanCard card = Parent as PanCard;
            if (card != null)
            {
                foreach (PanCardField field in card.CardFields)
                {
                    // Compares by reference, so matches depend on PanCardStructure.GetElement
                    // returning the same instances. With A and C grouped under B and B ungrouped,
                    // every one of them gets A, B, C in CardFields order, the field itself
                    // included.
                    if (field.GetDependentGroupMainField() == main)
                    {
                        result.Add(field);
                    }
                }
            }
            return result;
        }
    }
}
