namespace VelnoNor.Models
{
    /// <summary>
    /// jqGrid 行数据基类（待办、已办、我的单据、通知）
    /// </summary>
    public class rows
    {
        /// <summary>
        /// 行号
        /// </summary>
        public int id { get; set; }
        /// <summary>
        /// 是否超时
        /// </summary>
        public bool timeout { get; set; }
        /// <summary>
        /// 是否催办
        /// </summary>
        public bool urge { get; set; }
    }
}
