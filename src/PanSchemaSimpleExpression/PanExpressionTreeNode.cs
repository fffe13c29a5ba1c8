/*
 * A WinForms TreeNode that carries parse data for one node of an expression tree. The data is the
 * node's value type, the variable or function it refers to, the matched function usage, a start
 * index, and flags for function and bracket nodes. All the added properties are plain get/set with
 * no checks, so whatever builds the tree must keep them consistent with one another. Child nodes
 * are held in the inherited Nodes collection.
 */
using System.Windows.Forms;
using AlveLix;
using System.Xml.Serialization;

namespace PanSchemaSimpleExpression
{
    public class PanExpressionTreeNode : TreeNode
    {
        //默认构造函数
        public PanExpressionTreeNode()
            : base()
        { 
        }

        //带参数的构造函数
        public PanExpressionTreeNode(string text)
            : base(text)
        {
        }

        /// <summary>
        /// Stays ErrorExpression until a type is assigned to the node.
        /// </summary>
        private PanExpressionValueType _ExpressionValueType = PanExpressionValueType.ErrorExpression;

        /// <summary>
        /// Null unless the node stands for a variable.
        /// </summary>
        private PanExpressionVariable _Variable = null;

        private int _StartIndex = 0;

        private bool _IsFunction = false;

        /// <summary>
        /// Null unless the node stands for a function. IsFunction is a separate flag and is not
        /// derived from this field.
        /// </summary>
        private PanExpressionFunction _Function = null;

        /// <summary>
        /// Holds the usage signature chosen for a function node. Null until one is assigned.
        /// </summary>
        private PanExpressionFunctionUseType _UseType = null;

        private bool _IsBracket = false;

        public PanExpressionValueType ExpressionValueType
        {
            get
            {
                return _ExpressionValueType;
            }
            set
            {
                _ExpressionValueType = value;
            }
        }

        public PanExpressionVariable Variable
        {
            get
            {
                return _Variable;
            }
            set
            {
                _Variable = value;
            }
        }

        public int StartIndex
        {
            get
            {
                return _StartIndex;
            }
            set
            {
                _StartIndex = value;
            }
        }

        public bool IsFunction
        {
            get
            {
                return _IsFunction;
            }
            set
            {
                _IsFunction = value;
            }
        }

        public PanExpressionFunction Function
        {
            get
            {
                return _Function;
            }
            set
            {
                _Function = value;
            }
        }

        public PanExpressionFunctionUseType UseType
        {
            get
            {
                return _UseType;
            }
            set
            {
                _UseType = value;
            }
        }

        public bool IsBracket
        {
            get
            {
                return _IsBracket;
            }
            set
            {
                _IsBracket = value;
            }
        }
        
        //表达式树节点是否有孩子
        public bool HasChildren
        {
            get
            {
                // True as soon as at least one child node has been added to Nodes.
                return (Nodes.Count > 0);
            }
        }
        
    }
}
