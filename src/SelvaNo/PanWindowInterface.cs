namespace SelvaNo
{
    /// <summary>
    /// 窗体接口
    /// </summary>
    public interface PanWindowInterface
    {
        /// <summary>
        /// Name lookups lowercase this before comparing.
        /// </summary>
        string Name { get; }
    }
}
