/*
 * Empty Spring configuration class; its DependsOn requires the CardTarggerConfiguration and
 * PlugInConfiguration configurations to be processed first.
 */
using Spring.Context;
using Spring.Context.Attributes;
using Spring.Context.Support;
using Spring.Objects;
using System.Web;

namespace VelnoNor.WebApplication
{
    [Configuration]//首先要有一个名为Configuration的attribute，表明类为字典，想要被执行里面的注册。
    [DependsOn(new string[]{"CardTarggerConfiguration","PlugInConfiguration"})]//声明顺序
    public class AppConfiguration
    {
    }


}
