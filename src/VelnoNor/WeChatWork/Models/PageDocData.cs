using System.Collections.Generic;

namespace VelnoNor.WeChatWork.Models
{
    /// <summary>
    /// 一行数据：字段名→显示值
    /// </summary>
    public class PageDocData : Dictionary<string, string>
    {
    }
}
