using Spring.Stereotype;
using Spring.Transaction.Interceptor;
using System.Transactions;
using VelnoNor.ExternalServiceInterface;

namespace VelnoNor.Server
{
    /// <summary>
    /// 菜单服务处理类
    /// </summary>
    [Service("MenuService")]
    public class MenuService : IMenuService
    {
        public MenuService()
        {
        }
    }
}
