namespace VelnoNor.Service
{
    /// <summary>
    /// 待办是否需要检查附件的项目扩展，Spring 对象名 CheckAttachService（未配置时不检查）
    /// </summary>
    public interface ICheckAttachService
    {
        /// <summary>
        /// userId is a decimal key; doctype identifies the document type checked.
        /// </summary>
        bool IsNeedCheckAttach(string doctype, decimal userId);
    }
}
