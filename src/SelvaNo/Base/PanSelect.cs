/*
 * Holds a query's select list as "expression as alias" strings plus a filter ID, and maps an alias
 * back to its expression.
 */
using System;
using System.Collections.Specialized;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace SelvaNo.Base
{
    /// <summary>
    /// 查询（字段为 "真实名 as 角色名"）
    /// </summary>
    public class PanSelect : PanElementBase
    {
        [XmlArray("SelectField")]
        [XmlArrayItem("Field")]
        public StringCollection SelectField = new StringCollection();

        [XmlAttribute("Filter")]
        [JsonProperty(PropertyName = "Filter")]
        public string _Filter = "";

        [XmlIgnore]
        [JsonIgnore]
        public PanFilter Filter
        {
            get { return GetElement(_Filter, BelongTo) as PanFilter; }
            // Assigning null clears the stored ID to an empty string; otherwise the filter's ID is
            // stored.
            set { _Filter = value == null ? "" : value.ID; }
        }

        /// <summary>
        /// 根据角色名取查询字段的真实名
        /// </summary>
        public string GetTrueDBName(string roleName)
        {
            foreach (string field in SelectField)
            {
                // The last " as " wins and is matched case-insensitively after lowering. For
                // "t.code AS Num" the index is 6, so "Num" maps back to "t.code". A field with no
                // alias, or one that starts with " as ", gives an index of 0 or less and is
                // skipped. When nothing matches, roleName is returned unchanged.
                int index = field.ToLower().LastIndexOf(" as ");
                if (index > 0 && string.Equals(field.Substring(index + 4).Trim(), roleName, StringComparison.OrdinalIgnoreCase))
                {
                    return field.Substring(0, index).Trim();
                }
            }
            return roleName;
        }
    }
}
