/*
 * Contract every structure element meets: an ID, the structure it belongs to, and its parent
 * element.
 */
namespace SelvaNo
{
    /// <summary>
    /// 结构元素接口
    /// </summary>
    public interface PanElementInterface
    {
        string ID { get; set; }

        BelongToType BelongTo { get; set; }

        PanElementInterface Parent { get; set; }
    }
}
