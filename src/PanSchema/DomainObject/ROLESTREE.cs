/*
 * Plain get/set row holder with no logic. It is keyed by a decimal RoleId rather than an ID
 * property, and RoleId starts at 0 until set.
 */
using System;
using Nullables;
using VelnoNor.Core;

namespace PanSchema.DomainObject
{
    /// <summary>
    /// 卡片 ROLESTREE 的实体(表 ROLESTREE)
    /// </summary>
    [Serializable]
    public class ROLESTREE : AbstractDomainObject
    {
        public decimal RoleId { get; set; }
        /// <summary>
        /// CanCreateChildRole and RoleEnable are strings, not bools.
        /// </summary>
        public string CanCreateChildRole { get; set; }
        public string RoleCode { get; set; }
        public string RoleEnable { get; set; }
        public string RoleName { get; set; }
    }
}
