/*
 * Holds one card's display data: cols maps field name to caption, and each list entry maps field
 * name to shown value, in insertion order.
 */
using System.Collections.Generic;

namespace VelnoNor.WeChatWork.Models
{
    /// <summary>
    /// 一个卡片的显示内容：标题、列（字段名→显示名）、数据行
    /// </summary>
    public class PageDocContent
    {
        public string title;
        public Dictionary<string, string> cols = new Dictionary<string, string>();
        public LinkedList<PageDocData> list = new LinkedList<PageDocData>();
    }
}
