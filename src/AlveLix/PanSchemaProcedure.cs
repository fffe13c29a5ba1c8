/*
 * Keeps a process-wide registry of plug-in functions by name in a static dictionary.
 */
using System.Collections.Generic;

namespace AlveLix
{
    /// <summary>
    /// 插件函数注册表（由 ExternalFunctionInit 按 PanPlugInFunctionAttr 注册）
    /// </summary>
    public static class PanSchemaProcedure
    {
        private static readonly Dictionary<string, ProcedureData> _Procedures = new Dictionary<string, ProcedureData>();

        public static void Add(string name, string serviceName, string functionName, string groupName, PlugInFunctionType type)
        {
            lock (_Procedures)
            {
                // Adding a name that already exists replaces the earlier entry, so the last
                // registration wins.
                _Procedures[name] = new ProcedureData { Name = name, ServiceName = serviceName, FunctionName = functionName, Category = groupName, Type = type };
            }
        }

        public static ProcedureData Get(string name)
        {
            ProcedureData procedure;
            // The null check is needed because Dictionary lookups throw on a null key; a name that
            // is not found also gives null.
            return (name != null && _Procedures.TryGetValue(name, out procedure)) ? procedure : null;
        }

        public static IEnumerable<ProcedureData> GetAll()
        {
            // Returns the dictionary's live value collection rather than a copy.
            return _Procedures.Values;
        }
    }
}
