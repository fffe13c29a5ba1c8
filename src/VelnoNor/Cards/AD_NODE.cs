/*
 * Column-name constants for the process-node card, shared by code that reads that card.
 */
namespace VelnoNor.Cards
{
    /// <summary>
    /// 卡片 AD_Node（流程节点）的字段名
    /// </summary>
    public static class AD_NODE
    {
        public const string Field_ID = "ID";
        public const string Field_SheetPointer_xID = "SheetPointer_xID";
        public const string Field_NodeName = "NodeName";
    }
}
