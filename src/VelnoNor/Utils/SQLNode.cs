/*
 * Mutable tree node holding a name, a full name, and left and right field strings, with a parent
 * link and a child list. The strings start empty, not null. Setting Parent or adding to ChildNodes
 * does not update the other side, so callers must link both directions.
 */
using System.Collections.Generic;

namespace VelnoNor.Utils
{
    public class SQLNode
    {
        SQLNode _Parent;
        string _leftfield = "";
        string _nodefullname = "";
        string _nodename = "";
        string _rightfield = "";
        List<SQLNode> _ChildNodes = new List<SQLNode>();
        public SQLNode(string nodeName, string nodeFullName)
        {
            _nodename = nodeName;
            _nodefullname = nodeFullName;
        }
        public SQLNode Parent
        {
            get { return _Parent; }
            set { _Parent = value; }
        }
        public List<SQLNode> ChildNodes
        {
            get { return _ChildNodes; }
            set { _ChildNodes = value; }
        }
        
        public string LeftField
        {
            get { return _leftfield; }
            set { _leftfield = value; }
        }
        public string NodeFullName
        {
            get { return _nodefullname; }
            set { _nodefullname = value; }
        }
        public string NodeName
        {
            get { return _nodename; }
            set { _nodename = value; }
        }
        public string RightField
        {
            get { return _rightfield; }
            set { _rightfield = value; }
        }
    }
}
