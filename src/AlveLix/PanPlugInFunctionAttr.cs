/*
 * Attribute that names a plug-in function, its group, its function type and its parameter
 * descriptions.
 */
using System;

namespace AlveLix
{
    /// <summary>
    /// 标记插件函数：名称、分组、类型、参数说明
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class PanPlugInFunctionAttr : Attribute
    {
        public string name;
        public string groupName;
        public PlugInFunctionType type;
        public string[] paramDescription;

        /// <summary>
        /// Defaults to SERVERFUNCTION and, through the next constructor, to an empty description
        /// array, so paramDescription is null only if the four-argument constructor is passed null.
        /// </summary>
        public PanPlugInFunctionAttr(string name, string groupName)
            : this(name, groupName, PlugInFunctionType.SERVERFUNCTION)
        {
        }

        public PanPlugInFunctionAttr(string name, string groupName, PlugInFunctionType type)
            : this(name, groupName, type, new string[0])
        {
        }

        public PanPlugInFunctionAttr(string name, string groupName, PlugInFunctionType type, string[] paramDescription)
        {
            this.name = name;
            this.groupName = groupName;
            this.type = type;
            this.paramDescription = paramDescription;
        }
    }
}
