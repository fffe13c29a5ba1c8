namespace SelvaNo
{
    /// <summary>
    /// 元素所属的结构（决定按 ID 到哪个注册表中查找）
    /// </summary>
    public enum BelongToType
    {
        /// <summary>
        /// Zero value, so it is the default of unset fields of this type.
        /// </summary>
        Card,
        CardWindow,
        Role,
        OtherWindow
    }
}
