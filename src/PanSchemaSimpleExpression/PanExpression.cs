/*
 * Keeps a process-wide registry of functions keyed by name; add registers server-side functions,
 * and getAllFunction returns every registration.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace PanSchemaSimpleExpression
{
    /// <summary>
    /// 用于注册新的函数
    /// </summary>
    public class PanExpression
    {
        /// <summary>
        /// Static, so every caller shares one registry; keys use the default string comparer, so
        /// names differing only in case are separate entries.
        /// </summary>
        private static Dictionary<string, PanExpressionFunction> Procedure = new Dictionary<string, PanExpressionFunction>();

        /// <summary>
        /// 注册函数
        /// </summary>
        /// <param name="category"></param>
        /// <param name="description"></param>
        /// <param name="serviceName"></param>
        /// <param name="functionName"></param>
        public static PanExpressionFunction add(string category, string description, string serviceName, string functionName)
        {
            PanExpressionFunction func = new PanExpressionFunction()
            {
                Category = category,
                Description = description,
                ClassName = serviceName,
                Name = functionName,
                RunServer = true,
                RunClient =false,
                RunDB = false,
                UseInDBWhere = false
            };
            // Removing first lets a later registration with the same name replace the earlier one,
            // instead of making Dictionary.Add throw.
            if (Procedure.ContainsKey(functionName))
            {
                Procedure.Remove(functionName);
            }
            Procedure.Add(functionName, func);
            return func;
        }
        /// <summary>
        /// 获取所有的函数
        /// </summary>
        /// <returns></returns>
        public static PanExpressionFunction[] getAllFunction()
        {
            // Returns a new array, so callers can change it without touching the registry;
            // Dictionary gives no ordering guarantee.
            return Procedure.Values.ToArray();
        }
    }
}
