namespace BaseHelper
{
    /// <summary>
    /// 封账缓存（ZS_CloseAccountCatch.type）的类型
    /// </summary>
    public enum CloseAccountType
    {
        /// <summary>
        /// 封禁除外单据之外的全部单据（部分解封）
        /// </summary>
        ExceptDocs = -1,
        /// <summary>
        /// 封禁全部单据
        /// </summary>
        CloseDoc = 0,
        /// <summary>
        /// 封禁所列单据（部分封账）
        /// </summary>
        ExceptDocsIfPeople = 1
    }
}
