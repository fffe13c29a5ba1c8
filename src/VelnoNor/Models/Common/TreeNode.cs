/*
 * A node of a client-side tree. Nodes nest through children, so one root object carries the whole
 * subtree, and state holds per-node flags keyed by name.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace VelnoNor.Models.Common
{
    /// <summary>
    /// 前台树节点
    /// </summary>
    public class TreeNode
    {
        public string id { get; set; }

        public string text { get; set; }

        /// <summary>
        /// 节点状态（checked 等）
        /// </summary>
        public HybridDictionary state { get; set; }

        public List<TreeNode> children { get; set; }

        /// <summary>
        /// 单据类型名称
        /// </summary>
        public string docName { get; set; }
    }
}
