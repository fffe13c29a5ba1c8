/*
 * Holds one registry entry; Category receives the group name given at registration.
 */
namespace AlveLix
{
    /// <summary>
    /// 已注册的插件函数
    /// </summary>
    public class ProcedureData
    {
        public string Name;
        public string ServiceName;
        public string FunctionName;
        public string Category;
        public PlugInFunctionType Type;
    }
}
