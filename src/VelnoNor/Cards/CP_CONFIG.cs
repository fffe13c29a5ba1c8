namespace VelnoNor.Cards
{
    /// <summary>
    /// 卡片CP_CONFIG（移动审批节点配置）的字段名
    /// </summary>
    public class CP_CONFIG
    {
        /// <summary>
        /// 任务消息提示信息表达式
        /// </summary>
        public const string Field_PromptExpression = "PromptExpression";
    }
}
