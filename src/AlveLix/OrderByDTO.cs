namespace AlveLix
{
    /// <summary>
    /// 模型中定义的排序（Type 为元素类型，如 CardWindow）
    /// </summary>
    public class OrderByDTO
    {
        /// <summary>
        /// Plain public fields with no checks; any of them may be null.
        /// </summary>
        public string ID;
        public string BelongTo;
        public string Type;
    }
}
