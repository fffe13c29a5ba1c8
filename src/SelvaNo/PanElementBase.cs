/*
 * Base class for definition elements, storing ID, owning structure and parent ID as plain string
 * fields that XML and JSON serialize. Typed properties marked as ignored sit on top of those
 * fields. The parent is not held as an object: each read of Parent looks it up by parent ID in the
 * registry that BelongTo selects, so the parent must already be registered there.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SelvaNo
{
    /// <summary>
    /// 卡片元素基类
    /// </summary>
    public class PanElementBase : PanElementInterface
    {
        /// <summary>
        /// 元素的id标识
        /// </summary>
        [XmlAttribute("ID")]
        [JsonProperty(PropertyName = "ID")]
        public string _ID = "";

        /// <summary>
        /// 元素的id标识
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public string ID
        {
            get
            {
                return _ID;
            }
            set
            {
                _ID = value;
            }
        }

        [XmlAttribute("BelongTo")]
        [JsonProperty(PropertyName = "BelongTo")]
        public string _BelongTo = "";

        /// <summary>
        /// belong to type
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public BelongToType BelongTo
        {
            get
            {
                // Parsing is case-sensitive, and an empty or unknown stored value throws, so
                // BelongTo can only be read once it has been set or loaded.
                return (BelongToType)System.Enum.Parse(typeof(BelongToType), _BelongTo, false);
            }
            set
            {
                _BelongTo = value.ToString();
            }
        }

        [XmlAttribute("ParentID")]
        [JsonProperty(PropertyName = "ParentID")]
        public string _ParentID = "";

         
        /// <summary>
        /// 父亲元素
        /// </summary>
        [XmlIgnore]
        [JsonIgnore]
        public virtual PanElementInterface Parent
        {
            get
            {
                // An unset owner means there is no registry to search, so this returns null
                // instead of letting the BelongTo parse throw.
                if (string.IsNullOrEmpty(_BelongTo))
                {
                    return null;
                }
                return GetElement(_ParentID, BelongTo);
            }
            set
            {
                if (value != null)
                {
                    // Only the parent's ID is stored; BelongTo is left unchanged and decides which
                    // registry the getter searches.
                    _ParentID = value.ID;
                }
                else
                {
                    _ParentID = "";
                }
            }
        }

        protected PanElementInterface GetElement(string ID, BelongToType BelongTo)
        {
            // Each owner type has its own registry; any value not listed here yields null.
            switch (BelongTo)
            {
                case BelongToType.Card:
                    return PanCardStructure.GetElement(ID);
                case BelongToType.CardWindow:
                    return PanCardWindowStructure.GetElement(ID);
                case BelongToType.Role:
                    return PanRoleStructure.GetElement(ID);
                case BelongToType.OtherWindow:
                    return PanOtherWindowStructure.GetElement(ID);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns "" for a null element so callers can store the result without a null check.
        /// </summary>
        protected string GetElementID(PanElementBase Element)
        {
            if (Element != null)
            {
                return Element.ID;
            }
            return "";
        }
    }
}
