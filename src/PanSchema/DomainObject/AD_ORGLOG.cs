/*
 * Serializable AbstractDomainObject pairing every New property with an Old property of the same
 * suffix and type, fifteen pairs in all, alongside BillId, FlowID, FlowName, CreateTime, HasDo and
 * Operate. AD_WORKFLOWDISABLE has exactly the same names and types, and AD_ORGMODIFY shares the
 * New and Old pairs.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 AD_ORGLOG 的实体(表 AD_ORGLOG)
    /// </summary>
    [Serializable]
    public class AD_ORGLOG : AbstractDomainObject
    {
        public decimal ID { get; set; }
        public NullableDecimal BillId { get; set; }
        public NullableDateTime CreateTime { get; set; }
        public NullableDecimal FlowID { get; set; }
        public string FlowName { get; set; }
        /// <summary>
        /// HasDo and Operate are plain strings with no value set enforced here.
        /// </summary>
        public string HasDo { get; set; }
        public string NewCode { get; set; }
        public string NewField1 { get; set; }
        public string NewField2 { get; set; }
        public string NewField3 { get; set; }
        public string NewInnercode { get; set; }
        public string NewIsCompany { get; set; }
        public string NewIsParentBudget { get; set; }
        public string NewName { get; set; }
        public string NewOrgManager { get; set; }
        public string NewOrgMCode { get; set; }
        /// <summary>
        /// NewOrgMID and NewParentID are NullableDecimal while NewOrgMCode and NewParent are
        /// strings, so an ID and a text value are carried side by side; this class does not keep
        /// them in step.
        /// </summary>
        public NullableDecimal NewOrgMID { get; set; }
        public string NewParent { get; set; }
        public NullableDecimal NewParentID { get; set; }
        public string NewShotName { get; set; }
        public string NewSortCode { get; set; }
        public string OldCode { get; set; }
        public string OldField1 { get; set; }
        public string OldField2 { get; set; }
        public string OldField3 { get; set; }
        public string OldInnercode { get; set; }
        public string OldIsCompany { get; set; }
        public string OldIsParentBudget { get; set; }
        public string OldName { get; set; }
        public string OldOrgManager { get; set; }
        public string OldOrgMCode { get; set; }
        public NullableDecimal OldOrgMID { get; set; }
        public string OldParent { get; set; }
        public NullableDecimal OldParentID { get; set; }
        public string OldShotName { get; set; }
        public string OldSortCode { get; set; }
        public string Operate { get; set; }
    }
}
