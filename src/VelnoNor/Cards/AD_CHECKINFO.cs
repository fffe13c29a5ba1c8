/*
 * Column names of the approval-record card kept as constants, so code referring to that card's
 * columns shares one spelling of each name.
 */
namespace VelnoNor.Cards
{
    /// <summary>
    /// 卡片 AD_CheckInfo（审批记录）的字段名
    /// </summary>
    public static class AD_CHECKINFO
    {
        public const string Field_ID = "ID";
        public const string Field_SheetPointer_xID = "SheetPointer_xID";
        public const string Field_IsApproved = "IsApproved";
        public const string Field_IsUsing = "IsUsing";
        public const string Field_Node_xID = "Node_xID";
        /// <summary>
        /// 审批节点（Node_xID 的显示值）
        /// </summary>
        public const string Field_Node = "Node";
    }
}
