using System.Collections.Generic;

namespace VelnoNor.ExternalServiceInterface
{
    /// <summary>
    /// 树相关的服务
    /// </summary>
    public interface TreeInterface : ServiceBaseInterface
    {
        /// <summary>
        /// 取树的子节点
        /// </summary>
        /// <param name="ParentNodeId">节点ID</param>
        /// <param name="TreeWindowName">WindowElemet的Name属性</param>
        /// <returns>树子节点XML</returns>
        Dictionary<string, object> GetTreeChildNodes(string ParentNodeId, string TreeWindowName);
    }
}
