namespace VelnoNor.ExternalServiceInterface
{
    /// <summary>
    /// 附件相关的服务
    /// </summary>
    public interface AccessoryInterface : ServiceBaseInterface
    {
        /// <summary>
        /// 取附件的路径
        /// </summary>
        /// <param name="recordID">行ID</param>
        /// <param name="cardName">表单的Name属性</param>
        /// <param name="filterType">过滤类型是文档类型名称还是系统文件目录名称，filterType的值为：DocType或FileDir</param>
        /// <param name="filterValue">过滤的值</param>
        /// <returns>返回该行附件的路径字符串数组</returns>
        string[] GetFilePath(decimal recordID, string cardName, string filterType, string filterValue);

        /// <summary>
        /// 获取附件总数
        /// </summary>
        /// <param name="recordID"></param>
        /// <param name="cardName"></param>
        /// <returns></returns>
        int GetTotalAttacher(decimal recordID, string cardName);

        /// <summary>
        /// 获取显示日期格式的路径
        /// </summary>
        /// <param name="CardName"></param>
        /// <param name="DateMark"></param>
        /// <param name="FileName"></param>
        /// <returns></returns>
        string GetFilePath(string CardName, string DateMark, string FileName);


        /// <summary>
        /// 根据附件ID获取附件的存储路径
        /// </summary>
        /// <param name="accessoryId">附件表ID</param>
        /// <returns></returns>
        string GetFilePath(decimal accessoryId);

        /// <summary>
        /// 根据附件ID删除附件，并不删除数据库连接记录，只是将数据库中的字段设置为null
        /// </summary>
        /// <param name="accessoryId"></param>
        void DeleteAccessory(decimal accessoryId);
    }
}
