/*
 * Attached only to classes, it carries the card name that initCardTarggerFunction reads to build
 * its trigger keys.
 */
using System;

namespace VelnoNor.Attributes
{
    /// <summary>
    /// 标记表单触发器类，指定对应的表单名称
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ValteRenClassAttribute : Attribute
    {
        public string cardName = "";

        public ValteRenClassAttribute(string cardName)
        {
            this.cardName = cardName;
        }
    }
}
