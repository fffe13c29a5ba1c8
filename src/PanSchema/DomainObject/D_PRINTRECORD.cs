/*
 * Logs one print of a document: bill code, document ID and table, document type, company,
 * organization and user, the count in CurrentTimes, and the print date.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 D_PRINTRECORD 的实体(表 D_PRINTRECORD)
    /// </summary>
    [Serializable]
    public class D_PRINTRECORD : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public string Billcode { get; set; }
        public string ComName { get; set; }
        public string ComNameID { get; set; }
        /// <summary>
        /// CurrentTimes and every *ID property here are strings, so comparing or sorting them is
        /// textual; for example, "10" sorts before "9".
        /// </summary>
        public string CurrentTimes { get; set; }
        public string DocTableName { get; set; }
        public string DocType { get; set; }
        public string DocumentID { get; set; }
        public string OrgName { get; set; }
        public string OrgNameID { get; set; }
        public NullableDateTime PrintDate { get; set; }
        public string UserName { get; set; }
        public string UserNameID { get; set; }
    }
}
