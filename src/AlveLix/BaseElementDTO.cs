/*
 * Pairs a model element's ID with the element it belongs to; the constructor only stores both
 * values.
 */
namespace AlveLix
{
    /// <summary>
    /// 模型元素的标识（ID 与所属）
    /// </summary>
    public class BaseElementDTO
    {
        public string ID;
        public string BelongTo;

        public BaseElementDTO(string id, string belongTo)
        {
            ID = id;
            BelongTo = belongTo;
        }
    }
}
