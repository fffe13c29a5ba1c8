/*
 * Marks MenuService as a Spring service named "MenuService" implementing IMenuService, with only
 * an empty parameterless constructor.
 */
using Spring.Stereotype;
using System.Transactions;
using VelnoNor.ExternalServiceInterface;

namespace VelnoNor.Server
{
    /// <summary>
    /// 菜单服务处理类
    /// </summary>
    [Spring.Stereotype.Service("MenuService")]
    public class MenuService : IMenuService
    {
        public MenuService()
        {
        }
    }
}
