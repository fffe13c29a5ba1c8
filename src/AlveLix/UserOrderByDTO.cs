/*
 * Pairs one sort field name with its order text.
 */
namespace AlveLix
{
    /// <summary>
    /// 用户指定的排序字段与方向
    /// </summary>
    public class UserOrderByDTO
    {
        public string Field;
        public string Order;
    }
}
