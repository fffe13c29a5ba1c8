/*
 * Validates an expression against the configured operators, functions, parameters and data-set
 * fields, then renders the checked tree as database SQL, as named text or as C#-style code.
 * Validate runs a fixed pipeline: reset per-call state, split the text into words with offsets,
 * build a node tree where brackets and function arguments become children, regroup operands around
 * AND/OR, type nodes bottom-up, check each node against its neighbours, then collect errors and
 * compare the root type with the allowed types. Operator and function definitions are loaded
 * lazily from two XML files into static caches sharing one lock. Rendering reads the latest tree
 * and fills the used-variable lists.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections.Specialized;
using System.Windows.Forms;
using System.Collections;
using System.Linq;
using AlveLix;

namespace PanSchemaSimpleExpression
{
    /// <summary>
    /// Each instance holds the words, tree, errors and variables of its most recent Validate call,
    /// so the rendering, error and used-variable methods describe that call and one instance should
    /// handle one expression at a time. Static members are shared by all instances and hold the
    /// definitions loaded from the XML files together with the lookup tables derived from them.
    /// </summary>
    public class ValidateExpression
    {
        #region --变量初始化--

        /// <summary>
        /// 当前表达式类型
        /// </summary>
        private PanExpressionValueType _ThisExpressionType = PanExpressionValueType.NullExpression;
        /// <summary>
        /// 待分析的表达式
        /// </summary>
        private StringCollection ExpressionWords = null;
        /// <summary>
        /// 待分析的表达式的词在字符中的位置
        /// </summary>
        private ArrayList ExpressionWordPositions = null;
        /// <summary>
        /// 分析表达式的树的root
        /// </summary>
        public PanExpressionTreeNode ExpressionTreeRoot = null;
        /// <summary>
        /// Error集合
        /// </summary>
        private StringCollection ErrorCollection = null;
        /// <summary>
        /// Error所在Node集合
        /// </summary>
        public Hashtable ErrorTreeNodes = null;
        /// <summary>
        /// 所有合法数据集
        /// </summary>
        private List<PanExpressionDataSet> AllPanDataSet = null;
        /// <summary>
        /// 构成此表达式所有参数
        /// </summary>
        private StringCollection UsedParameters = new StringCollection();
        /// <summary>
        /// 构成此表达式的所有变量
        /// </summary>
        private List<PanExpressionVariable> UsedVariables = new List<PanExpressionVariable>();
        /// <summary>
        /// 公式校验的表达式所在的变量列表
        /// </summary>
        private PanExpressionVariableCollection ExpressionVariables = null;
        /// <summary>
        /// 是否为过滤表达式
        /// </summary>
        private bool _IsFilter;
        /// <summary>
        /// 允许返回的类型
        /// </summary>
        private PanExpressionValueType[] NeedReturnType;

        /// <summary>
        /// Where the expression will run; set in Validate, it decides which functions
        /// ValidateFunction allows and which executive list IsExecutive consults.
        /// </summary>
        private PanExpressionRunType _RunType;

        /// <summary>
        /// 返回表达式类型
        /// </summary>
        public PanExpressionValueType ThisExpressionType
        {
            // Computed by ValidateFromRoot from the root bracket group; it stays NullExpression
            // when the expression is blank.
            get
            {
                return _ThisExpressionType;
            }
        }

        /// <summary>
        /// Holds the run type of the last non-blank validation; a blank expression leaves the
        /// earlier value in place because Validate never reaches the assignment.
        /// </summary>
        public PanExpressionRunType RunType
        {
            get
            {
                return _RunType;
            }
        }

        /// <summary>
        /// 是否为过滤表达式
        /// </summary>
        public bool IsFilter
        {
            get
            {
                return _IsFilter;
            }
            // Only the rendering side reads this: the value is passed to each variable's
            // run-string conversion in ToExpression and ParameterXmlString, so it must be set
            // before those calls, and validation itself ignores it.
            set
            {
                _IsFilter = value;
            }
        }
        #endregion

        /// <summary>
        /// Directory holding PanExpressionFunctionXML.xml and PanExpressionOperatorXML.xml; when
        /// blank at load time it is overwritten with the application base directory, so reading it
        /// afterwards shows the directory actually used.
        /// </summary>
        public static string _ExpressionFunctionXmlDirectory = "";

        /// <summary>
        /// Must be set before the first access to FunctionCollection or OperatorCollection, because
        /// both are loaded once and cached for the life of the process; a later change does not
        /// reload the definitions already in memory.
        /// </summary>
        public static string ExpressionFunctionXmlDirectory
        {
            get
            {
                return _ExpressionFunctionXmlDirectory;
            }
            set
            {
                _ExpressionFunctionXmlDirectory = value;
            }
        }

        #region --静态变量设置--

        private static List<string> _ServerExecutiveList = null;
        /// <summary>
        /// Built on first access from all executives and then cached with no lock and no refresh:
        /// it keeps the names whose procedure type is Server or whose external function is flagged
        /// as a server function. IsExecutive consults it when the run type is Server.
        /// </summary>
        public static List<string> ServerExecutiveList
        {
            get
            {
                if (_ServerExecutiveList == null)
                {
                    _ServerExecutiveList = new List<string>();
                    SelvaNo.Base.PanExecutive[] allExec = SelvaNo.PanRoleStructure.GetAllExecutives();
                    foreach (var oneExec in allExec)
                    {
                        if (oneExec.AppProcesses.Procedure.Type == SelvaNo.Base.ProcedureType.Server ||
                            (oneExec.AppProcesses.Procedure.ExternalFunction != null && oneExec.AppProcesses.Procedure.ExternalFunction.IsServerFunction))
                        {
                            _ServerExecutiveList.Add(oneExec.Name);
                        }
                    }
                }
                return _ServerExecutiveList;
            }
        }

        private static List<string> _ClientExecutiveList = null;
        /// <summary>
        /// Names of every executive, cached on first access in the same way as the server list;
        /// IsExecutive uses it for the Client run type, so a client expression may name any
        /// executive.
        /// </summary>
        public static List<string> ClientExecutiveList
        {
            get
            {
                if (_ClientExecutiveList == null)
                {
                    _ClientExecutiveList = new List<string>();
                    SelvaNo.Base.PanExecutive[] allExec = SelvaNo.PanRoleStructure.GetAllExecutives();
                    foreach (var oneExec in allExec)
                    {
                        _ClientExecutiveList.Add(oneExec.Name);
                    }
                }
                return _ClientExecutiveList;
            }
        }
        private static PanExpressionFunctionCollection _FunctionCollection = null;
        private static PanExpressionOperatorCollection _OperatorCollection = null;
        /// <summary>
        /// One lock guards every lazy static cache. Some of those getters call others while holding
        /// it (ExpressionValueType reads OperatorCollection and FunctionCollection,
        /// BracketFunctions reads FunctionCollection); a C# lock is re-entrant for the thread that
        /// holds it, so these nested acquisitions do not block.
        /// </summary>
        private static object LockLoader = new object();

        /// <summary>
        /// 公式中所使用的函数
        /// </summary>
        public static PanExpressionFunctionCollection FunctionCollection
        {
            // Loads the function definitions once under the lock: the XML file is deserialized
            // with XmlSerializer and the functions returned by PanExpression.getAllFunction are
            // appended to its array. If opening or deserializing fails the exception propagates
            // and the field stays null, so the next access attempts the whole load again.
            get
            {
                lock (LockLoader)
                {
                    if (_FunctionCollection == null)
                    {
                        try
                        {
                            if (AlveLix.StringProecss.IsNullOrBlank(ExpressionFunctionXmlDirectory) == true)
                            {
                                // Writing back through the public property makes the fallback
                                // directory visible to later loads, including the operator file
                                // read by OperatorCollection.
                                ExpressionFunctionXmlDirectory = AppDomain.CurrentDomain.BaseDirectory;
                            }
                            System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(PanExpressionFunctionCollection));
                            System.IO.FileStream fs = new System.IO.FileStream(System.IO.Path.Combine(ExpressionFunctionXmlDirectory, "PanExpressionFunctionXML.xml"), System.IO.FileMode.Open);
                            _FunctionCollection = (PanExpressionFunctionCollection)xmlSerializer.Deserialize(fs);
                            fs.Close();
                            fs.Dispose();
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                        // Runs only after a successful load, so the extra functions are appended
                        // exactly once per process; the combined array is what BracketFunctions
                        // and ExpressionValueType are built from.
                        _FunctionCollection.Functions = _FunctionCollection.Functions.Concat(PanExpression.getAllFunction()).ToArray();
                    }
                    return _FunctionCollection;
                }
            }
        }
        /// <summary>
        /// 运算符
        /// </summary>
        public static PanExpressionOperatorCollection OperatorCollection
        {
            // Same one-time load as FunctionCollection but from PanExpressionOperatorXML.xml and
            // with nothing appended; the operator list feeds both the tokenizer through
            // ExpressionOperators and the word-to-type map ExpressionValueType.
            get
            {
                lock(LockLoader)
                {
                    if (_OperatorCollection == null)
                    {
                        try
                        {
                            if (AlveLix.StringProecss.IsNullOrBlank(ExpressionFunctionXmlDirectory) == true)
                            {
                                ExpressionFunctionXmlDirectory = AppDomain.CurrentDomain.BaseDirectory;
                            }
                            System.Xml.Serialization.XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(PanExpressionOperatorCollection));
                            System.IO.FileStream fs = new System.IO.FileStream(System.IO.Path.Combine(ExpressionFunctionXmlDirectory, "PanExpressionOperatorXML.xml"), System.IO.FileMode.Open);
                            _OperatorCollection = (PanExpressionOperatorCollection)xmlSerializer.Deserialize(fs);
                            fs.Close();
                            fs.Dispose();
                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                    }
                    return _OperatorCollection;
                }
            }
        }

        /// <summary>
        /// Returns a new array on each call, so a caller may change it without affecting others. It
        /// is the allowed-result set used when NullValueExpression is requested;
        /// NullValueExpression itself is not in it, while NullExpression is.
        /// </summary>
        public static PanExpressionValueType[] DefaultNeedValueType
        {
            get
            {
                return new PanExpressionValueType[] { PanExpressionValueType.BoolExpression, PanExpressionValueType.DateExpression, PanExpressionValueType.NullExpression, PanExpressionValueType.NumberExpression, PanExpressionValueType.StringExpression, PanExpressionValueType.TimeExpression };
            }
        }

        /// <summary>
        /// Turns a single requested type into the array Validate expects: NullValueExpression means
        /// any of the default types, any other value allows exactly that type. For example,
        /// requesting NumberExpression makes an expression typed StringExpression fail with the
        /// return-type error.
        /// </summary>
        public bool ValidateExpressionByType(string expression, PanExpressionDataSet panDataSet, PanExpressionValueType valueType, PanExpressionRunType runType)
        {

            return this.Validate(expression, valueType == PanExpressionValueType.NullValueExpression ? DefaultNeedValueType : new PanExpressionValueType[] { valueType }, panDataSet, runType);
        }

        public bool ValidateExpressionByType(string expression, List<PanExpressionDataSet> allDataSet, PanExpressionValueType valueType, PanExpressionRunType runType)
        {
            return this.Validate(expression, valueType == PanExpressionValueType.NullValueExpression ? DefaultNeedValueType : new PanExpressionValueType[] { valueType }, allDataSet, runType);
        }

        /// <summary>
        /// Same type mapping as the other overloads, but with caller-supplied parameters, which
        /// Validate adds to the variable collection ahead of the data sets.
        /// </summary>
        public bool ValidateExpressionByType(string expression, PanExpressionParameterCollection parameterCollection, List<PanExpressionDataSet> allDataSet, PanExpressionValueType valueType, PanExpressionRunType runType)
        {
            return this.Validate(expression, valueType == PanExpressionValueType.NullValueExpression ? DefaultNeedValueType : new PanExpressionValueType[] { valueType }, parameterCollection, allDataSet, runType);
        }
        #endregion

        #region --开始校验--
        /// <summary>
        /// Convenience overload: instead of caller parameters it supplies a new
        /// PanExpressionParameterCollection constructed with (true, false).
        /// </summary>
        public bool Validate(string expression, PanExpressionValueType[] needReturnType, PanExpressionDataSet panDataSet, PanExpressionRunType runType)
        {
            return Validate(expression, needReturnType, new PanExpressionParameterCollection(true, false), panDataSet, runType);
        }

        public bool Validate(string expression, PanExpressionValueType[] needReturnType, List<PanExpressionDataSet> allDataSet, PanExpressionRunType runType)
        {
            return Validate(expression, needReturnType, new PanExpressionParameterCollection(true, false), allDataSet, runType);
        }

        /// <summary>
        /// Wraps one data set in a list; a null data set gives an empty list, so names can then
        /// resolve only through the parameters.
        /// </summary>
        public bool Validate(string expression, PanExpressionValueType[] needReturnType, PanExpressionParameterCollection parameters, PanExpressionDataSet panDataSet, PanExpressionRunType runType)
        {
            List<PanExpressionDataSet> panDataSets = new List<PanExpressionDataSet>();
            if (panDataSet != null)
                panDataSets.Add(panDataSet);
            return Validate(expression, needReturnType, parameters, panDataSets,
                runType);
        }

        /// <summary>
        /// Runs the whole pipeline in a fixed order and returns whether the expression is valid and
        /// of an allowed type. A null or whitespace-only expression skips every step and is
        /// accepted, because the root type stays NullExpression and IsLegalExpression accepts that
        /// type. Errors from every stage accumulate and are read afterwards with GetErrors or
        /// GetAllErrors.
        /// </summary>
        public bool Validate(string expression, PanExpressionValueType[] needReturnType, PanExpressionParameterCollection parameters, List<PanExpressionDataSet> allDataSet, PanExpressionRunType runType)
        {
            // Must come first: it replaces the word lists, tree and error tables that the
            // tokenizer and later steps write into, so nothing carries over from an earlier call.
            BeforeValidate();
            if (IsNotNullOrBlank(expression))
            {

                //初始化环境变量
                ExpressionVariables = new PanExpressionVariableCollection();
                // The variables must exist before the tree is built, because BuildTree types each
                // word by looking its name up in this collection. Parameters go in before the data
                // sets, and allDataSet must not be null here since it is enumerated.
                ExpressionVariables.Add(parameters);
                foreach (PanExpressionDataSet doOne in allDataSet)
                    ExpressionVariables.Add(doOne);

                _RunType = runType;
                AllPanDataSet = allDataSet;
                NeedReturnType = needReturnType;

                // Tokenizing can already record an error for an unclosed quote, which later makes
                // IsLegalExpression return false even if the tree types cleanly.
                SeparateExpressionString(expression);
                // Words that are neither typed operators nor known variables enter the tree as
                // ErrorExpression, which here means not yet typed; the later steps assign their
                // real types.
                BuildTree();

                //为参数包含AND\OR的表达式 进行组织
                AndOrAnalysis(ExpressionTreeRoot);
                // Typing runs after regrouping so that each AND/OR operand is typed as one bracket
                // group, and the neighbour check runs last because it compares the types assigned
                // here.
                ValidateFromRoot();
                //以下检查各个运算符的前面和后面操作数是否合适
                CheckPreviousAndNext();
            }

            // Also reached for a blank expression, where it finds no nodes and no errors and
            // accepts the NullExpression result.
            return IsLegalExpression();
        }

        /// <summary>
        /// 对存在AND\OR的表达式进行组合
        /// </summary>
        private void AndOrAnalysis(PanExpressionTreeNode ParentNode)
        {
            // Recurses into every child first, then, if this node has any AND/OR child, rebuilds
            // its child list into bracket groups split at every AND/OR and comma. Example:
            // children a = 1 AND b > 2 become a group holding a = 1, then AND, then a group
            // holding b > 2. Groups are "()" nodes typed ErrorExpression, so GetBracketType types
            // each one later and the renderers wrap them in parentheses.
            TreeNodeCollection Nodes = ParentNode.Nodes;
            int AndOrCount = 0;
            if (Nodes != null && Nodes.Count != 0)
            {
                foreach (PanExpressionTreeNode oneNode in Nodes)
                {
                    if (oneNode.ExpressionValueType == PanExpressionValueType.AndOrExpression)
                    {
                        AndOrCount++;
                    }
                    // The recursion into children happens inside the counting loop, before this
                    // level is changed, so the foreach never sees its own collection modified.
                    AndOrAnalysis(oneNode);
                }
                if (AndOrCount != 0)
                {
                    //进行组合重建
                    PanExpressionTreeNode LastNode = null;
                    // The first child is captured before the first group is inserted at index 0,
                    // so the walk starts at the original first operand rather than at the new
                    // group.
                    PanExpressionTreeNode CurrNode = (PanExpressionTreeNode)ParentNode.Nodes[0];
                    PanExpressionTreeNode NewNode = new PanExpressionTreeNode("()");
                    NewNode.ExpressionValueType = PanExpressionValueType.ErrorExpression;
                    ParentNode.Nodes.Insert(LastNode == null ? 0 : LastNode.Index, NewNode);
                    PanExpressionTreeNode NextNode;
                    while (CurrNode != null)
                    {
                        // NextNode is read before Remove, because a removed node no longer has a
                        // sibling to follow.
                        NextNode = (PanExpressionTreeNode)CurrNode.NextNode;
                        // A separator stays at this level and opens a fresh group right after it,
                        // so commas in a function's argument list also split groups once that list
                        // contains an AND/OR. A leading or trailing separator leaves an empty
                        // group, which GetBracketType types as ErrorExpression and
                        // IsLegalExpression then reports.
                        if (CurrNode.ExpressionValueType == PanExpressionValueType.AndOrExpression || CurrNode.ExpressionValueType == PanExpressionValueType.CommaExpression)
                        {//如果当前str为and或者OR，则进行组合;
                            LastNode = CurrNode;
                            NewNode = new PanExpressionTreeNode("()");
                            NewNode.ExpressionValueType = PanExpressionValueType.ErrorExpression;
                            ParentNode.Nodes.Insert(LastNode.Index + 1, NewNode);
                        }
                        else
                        {
                            CurrNode.Remove();
                            NewNode.Nodes.Add(CurrNode);
                        }
                        CurrNode = NextNode;
                    }
                }
            }
        }

        /// <summary>
        /// 分析表达式是否合法
        /// </summary>
        /// <returns></returns>
        private bool IsLegalExpression()
        {
            //以下对不合法的进行标识
            PanExpressionTreeNode ParentNode = ExpressionTreeRoot;
            // Walks every node below the root depth-first without recursion: down to the first
            // child, else to the next sibling, else up until an ancestor has a next sibling,
            // stopping when that climb reaches the root. Every node still typed ErrorExpression
            // gets an error; a node that already has one is skipped by AddExpressionError.
            if (ParentNode.Nodes.Count != 0)
            {
                while (ParentNode != null)
                {
                    if (ParentNode != ExpressionTreeRoot && ParentNode.ExpressionValueType == PanExpressionValueType.ErrorExpression)
                    {
                        AddExpressionError(ParentNode.Text + " 错误.", ParentNode);
                    }
                    //确定处理下级还是同级
                    if (ParentNode.Nodes.Count != 0)
                    {
                        ParentNode = (PanExpressionTreeNode)ParentNode.Nodes[0];
                    }
                    else
                    {
                        if (ParentNode.NextNode != null)
                        {
                            ParentNode = (PanExpressionTreeNode)ParentNode.NextNode;
                        }
                        else
                        {
                            // Climbs while the parent is not the root and has no later sibling;
                            // the root test comes first, so the walk never moves to a sibling of
                            // the root.
                            while (ParentNode.Parent != ExpressionTreeRoot && ParentNode.Parent.NextNode == null)
                            {
                                ParentNode = (PanExpressionTreeNode)ParentNode.Parent;
                            }
                            if (ParentNode.Parent == ExpressionTreeRoot)
                            {
                                ParentNode = null;
                            }
                            else
                            {
                                ParentNode = (PanExpressionTreeNode)ParentNode.Parent.NextNode;
                            }
                        }

                    }
                }
            }
            // The result-type test applies only when no error has been recorded anywhere,
            // including during tokenizing. Example: an expression typed NumberExpression passes
            // when NeedReturnType contains NumberExpression, and with NeedReturnType holding only
            // BoolExpression it gets the return-type error on the root.
            if (ErrorCollection.Count == 0)
            {
                if (NeedReturnType != null)
                {
                    foreach (var oneNeedReturnType in NeedReturnType)
                    {
                        if (oneNeedReturnType == this._ThisExpressionType)
                            return true;
                    }
                }
                // A NullExpression result passes whatever was requested, and with a null
                // NeedReturnType it is the only result type that passes.
                if (this._ThisExpressionType == PanExpressionValueType.NullExpression)
                    return true;
                AddExpressionError("返回值类型错误", ExpressionTreeRoot);
                return false;
            }
            return false;
        }

        /// <summary>
        /// 检查各个运算符的前面和后面操作数是否合适
        /// </summary>
        private void CheckPreviousAndNext()
        {
            CheckChildrenPreAndNext(ExpressionTreeRoot);
        }

        /// <summary>
        /// 检查这个Node的子节点的合法性
        /// </summary>
        /// <param name="ParentNode"></param>
        private void CheckChildrenPreAndNext(PanExpressionTreeNode ParentNode)
        {
            // Checks each child against the types of its neighbours, using NullExpression for a
            // missing neighbour at either end. On the first failure it marks the parent
            // ErrorExpression, records the error on the offending child and stops, leaving the
            // later siblings and their subtrees unchecked. Children already typed ErrorExpression
            // are not descended into.
            foreach (PanExpressionTreeNode oneNode in ParentNode.Nodes)
            {
                PanExpressionValueType PreExp = oneNode.PrevNode == null ? PanExpressionValueType.NullExpression : ((PanExpressionTreeNode)oneNode.PrevNode).ExpressionValueType;
                PanExpressionValueType NextExp = oneNode.NextNode == null ? PanExpressionValueType.NullExpression : ((PanExpressionTreeNode)oneNode.NextNode).ExpressionValueType;
                PanExpressionValueType ThisExp = oneNode.ExpressionValueType;
                if (!ValidatePreAndNext(ThisExp, PreExp, NextExp))
                {
                    // Marking the parent makes IsLegalExpression report it as well, unless the
                    // parent is the root, which that walk leaves out.
                    ParentNode.ExpressionValueType = PanExpressionValueType.ErrorExpression;
                    AddExpressionError(oneNode.Text + " 前后参数类型错误.", oneNode);
                    return;
                }
                if (oneNode.Nodes.Count != 0 && !(oneNode.ExpressionValueType == PanExpressionValueType.ErrorExpression))
                {
                    CheckChildrenPreAndNext(oneNode);
                }
            }
        }

        /// <summary>
        /// 检查运算符
        /// </summary>
        /// <param name="ThisExp"></param>
        /// <param name="PreExp"></param>
        /// <param name="NextExp"></param>
        /// <returns></returns>
        private bool ValidatePreAndNext(PanExpressionValueType ThisExp, PanExpressionValueType PreExp, PanExpressionValueType NextExp)
        {
            // Any type missing from the neighbour table, ErrorExpression included, fails at once.
            // For MultiplyDivide, Plus and WhetherEqual both sides must be the same listed type: 1
            // + 2 and 'a' + 'b' pass, 1 + 'b' fails because the two sides differ.
            PanExpressionValueType[] LegalPreExp = (PanExpressionValueType[])OperatorsPreAndNextExpression[ThisExp];
            if (LegalPreExp != null)
            {
                switch (ThisExp)
                {
                    case PanExpressionValueType.MultiplyDivideExpression:
                    case PanExpressionValueType.PlusExpression:
                    case PanExpressionValueType.WhetherEqualExpression:
                        return HasThisExpType(PreExp, LegalPreExp) == true && PreExp == NextExp;
                    // EqualUnequalExpression accepts two listed types that are equal, or any
                    // listed type paired with NullValueExpression on either side; so a number
                    // against a null value passes, while a number against a date fails.
                    case PanExpressionValueType.EqualUnequalExpression:
                        return HasThisExpType(PreExp, LegalPreExp) == true &&
                            HasThisExpType(NextExp, LegalPreExp) == true &&
                            ((PreExp != NextExp && PreExp != PanExpressionValueType.NullValueExpression) == false || NextExp == PanExpressionValueType.NullValueExpression);
                    // Minus only needs its table entry to exist: the right side must be a number,
                    // and the left may be a number, the start of the list, AND/OR, a comma or a
                    // comparison, which lets a minus that opens a list or follows a comma act as a
                    // sign.
                    case PanExpressionValueType.MinusExpression:
                        return
                            NextExp == PanExpressionValueType.NumberExpression &&
                            (PreExp == PanExpressionValueType.NumberExpression ||
                            PreExp == PanExpressionValueType.NullExpression ||
                            PreExp == PanExpressionValueType.AndOrExpression ||
                            PreExp == PanExpressionValueType.CommaExpression ||
                            PreExp == PanExpressionValueType.EqualUnequalExpression ||
                            PreExp == PanExpressionValueType.WhetherEqualExpression);
                    // All other entries, the value types themselves included, list the types
                    // allowed on each side: a BoolExpression may only border AND/OR, a comma or
                    // the list edge, so two adjacent conditions fail.
                    default:
                        return HasThisExpType(PreExp, LegalPreExp) == true &&
                            HasThisExpType(NextExp, LegalPreExp) == true;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 检查是否存在指定的运算符
        /// </summary>
        /// <param name="CheckedExp"></param>
        /// <param name="LegalExps"></param>
        /// <returns></returns>
        private bool HasThisExpType(PanExpressionValueType CheckedExp, PanExpressionValueType[] LegalExps)
        {
            if (LegalExps != null)
            {
                for (int i = 0, count = LegalExps.Length; i < count; i++)
                {
                    if (CheckedExp == LegalExps[i])
                        return true;
                }
            }
            return false;
        }

        private static Hashtable _OperatorsPreAndNextExpression = null;
        /// <summary>
        /// Maps a node type to the neighbour types it accepts and is read by ValidatePreAndNext; it
        /// is built once under the shared lock, while the setter replaces the whole table for every
        /// instance without taking the lock.
        /// </summary>
        private static Hashtable OperatorsPreAndNextExpression
        {
            get
            {
                lock (LockLoader)
                {
                    if (_OperatorsPreAndNextExpression == null)
                    {
                        _OperatorsPreAndNextExpression = new Hashtable();
                        _OperatorsPreAndNextExpression.Add(PanExpressionValueType.MultiplyDivideExpression,
                            new PanExpressionValueType[] { PanExpressionValueType.NumberExpression });

                        _OperatorsPreAndNextExpression.Add(PanExpressionValueType.MinusExpression,
                            new PanExpressionValueType[] { PanExpressionValueType.NumberExpression, PanExpressionValueType.AndOrExpression, PanExpressionValueType.CommaExpression, PanExpressionValueType.EqualUnequalExpression, PanExpressionValueType.NullExpression, PanExpressionValueType.WhetherEqualExpression });

                        _OperatorsPreAndNextExpression.Add(PanExpressionValueType.PlusExpression,
                            new PanExpressionValueType[] { PanExpressionValueType.NumberExpression, PanExpressionValueType.StringExpression });

                        _OperatorsPreAndNextExpression.Add(PanExpressionValueType.WhetherEqualExpression,
                            new PanExpressionValueType[] { PanExpressionValueType.NumberExpression, PanExpressionValueType.DateExpression, PanExpressionValueType.StringExpression, PanExpressionValueType.TimeExpression });

                        _OperatorsPreAndNextExpression.Add(PanExpressionValueType.EqualUnequalExpression,
                            new PanExpressionValueType[] { PanExpressionValueType.NumberExpression, PanExpressionValueType.DateExpression, PanExpressionValueType.StringExpression, PanExpressionValueType.TimeExpression, PanExpressionValueType.NullValueExpression });

                        _OperatorsPreAndNextExpression.Add(PanExpressionValueType.AndOrExpression,
                            new PanExpressionValueType[] { PanExpressionValueType.BoolExpression });

                        _OperatorsPreAndNextExpression.Add(PanExpressionValueType.BoolExpression,
                            new PanExpressionValueType[] { PanExpressionValueType.AndOrExpression, PanExpressionValueType.CommaExpression, PanExpressionValueType.NullExpression });

                        _OperatorsPreAndNextExpression.Add(PanExpressionValueType.CommaExpression,
                            new PanExpressionValueType[] { PanExpressionValueType.BoolExpression, PanExpressionValueType.DateExpression, PanExpressionValueType.NumberExpression, PanExpressionValueType.StringExpression, PanExpressionValueType.TimeExpression, PanExpressionValueType.NullValueExpression });

                        _OperatorsPreAndNextExpression.Add(PanExpressionValueType.DateExpression,
                            new PanExpressionValueType[] { PanExpressionValueType.CommaExpression, PanExpressionValueType.WhetherEqualExpression, PanExpressionValueType.NullExpression, PanExpressionValueType.AndOrExpression, PanExpressionValueType.EqualUnequalExpression });

                        _OperatorsPreAndNextExpression.Add(PanExpressionValueType.StringExpression,
                            new PanExpressionValueType[] { PanExpressionValueType.CommaExpression, PanExpressionValueType.PlusExpression, PanExpressionValueType.NullExpression, PanExpressionValueType.AndOrExpression, PanExpressionValueType.WhetherEqualExpression, PanExpressionValueType.EqualUnequalExpression });
                        _OperatorsPreAndNextExpression.Add(PanExpressionValueType.TimeExpression,
                            new PanExpressionValueType[] { PanExpressionValueType.CommaExpression, PanExpressionValueType.WhetherEqualExpression, PanExpressionValueType.NullExpression, PanExpressionValueType.AndOrExpression, PanExpressionValueType.EqualUnequalExpression });
                        // A number may border arithmetic, comparison and AND/OR operators, a comma
                        // or the list edge, but not another value, so the words 1 2 fail at the
                        // first number.
                        _OperatorsPreAndNextExpression.Add(PanExpressionValueType.NumberExpression,
                            new PanExpressionValueType[] { PanExpressionValueType.CommaExpression, PanExpressionValueType.MultiplyDivideExpression, PanExpressionValueType.MinusExpression, PanExpressionValueType.PlusExpression, PanExpressionValueType.WhetherEqualExpression, PanExpressionValueType.NullExpression, PanExpressionValueType.AndOrExpression, PanExpressionValueType.EqualUnequalExpression });
                        _OperatorsPreAndNextExpression.Add(PanExpressionValueType.NullValueExpression,
                           new PanExpressionValueType[] { PanExpressionValueType.AndOrExpression, PanExpressionValueType.CommaExpression, PanExpressionValueType.EqualUnequalExpression, PanExpressionValueType.NullExpression });
                    }
                    return _OperatorsPreAndNextExpression;
                }
            }
            set { _OperatorsPreAndNextExpression = value; }
        }

        /// <summary>
        /// 构造Node树
        /// </summary>
        private void BuildTree()
        {
            // Covers the whole word list; as in the recursive overload, the end index is
            // exclusive.
            BuildTree(ExpressionTreeRoot, 0, ExpressionWords.Count);
        }

        /// <summary>
        /// 构造Node树
        /// </summary>
        /// <param name="Root"></param>
        /// <param name="StartIndex"></param>
        /// <param name="EndIndex"></param>
        private void BuildTree(PanExpressionTreeNode Root, int StartIndex, int EndIndex)
        {
            // Turns the words from StartIndex up to but not including EndIndex into children of
            // Root. A bracket starts a recursive build over the words between it and its matching
            // close, and the brackets themselves become no nodes. If the word before the bracket
            // is a function name, the contents become that function node's children; otherwise a
            // new "()" node holds them, so F ( a , b ) gives a node F with children a , b.
            PanExpressionTreeNode LastNode = null;
            int i = StartIndex;
            while (i < EndIndex)
            {
                if (((string)ExpressionWords[i]).Equals("("))
                {
                    PanExpressionTreeNode node = new PanExpressionTreeNode();
                    node.Text = "()";
                    node.ExpressionValueType = PanExpressionValueType.ErrorExpression;
                    if (LastNode != null && IsBracketFunction(LastNode.Text))
                    {
                        node = LastNode;
                    }
                    else
                    {
                        Root.Nodes.Add(node);
                        LastNode = node;
                    }
                    // An unmatched opening bracket ends the build of this level at once: the
                    // remaining words are not added and the node that was to receive the bracket
                    // contents keeps no children.
                    int bracketEndIndex = GetBracketEndIndex(i);
                    if (bracketEndIndex == -1)
                    {
                        return;
                    }
                    BuildTree(node, i + 1, bracketEndIndex);
                    // Continues after the matching close; LastNode still points at the function or
                    // bracket node, so its text decides how a directly following bracket is
                    // treated.
                    i = bracketEndIndex + 1;
                }
                else
                {
                    PanExpressionTreeNode node = new PanExpressionTreeNode();
                    string NodeText = ExpressionWords[i];
                    // The word's start offset in the original text stays on the node and becomes
                    // the prefix of any error message recorded for it.
                    node.StartIndex = (int)ExpressionWordPositions[i];
                    node.Text = NodeText;
                    node.ExpressionValueType = GetExpressionValueType(NodeText, i, node);
                    Root.Nodes.Add(node);
                    LastNode = node;
                    i++;
                }
            }
        }

        /// <summary>
        /// 确定函数表达式节点的类型（该方法在报存节点类型时使用）
        /// </summary>
        /// <param name="Node"></param>
        /// <param name="ParameterIndex"></param>
        private void ConfirmFunctionNodeTypeAtLast(PanExpressionTreeNode Node, int ParameterIndex)
        {
            // Gives a function node the type of one of its arguments: commas among the children
            // are counted until ParameterIndex of them are passed, then the node after that comma,
            // or the first child when ParameterIndex is 0, supplies the type. Example: children x
            // , 'a' , 'b' with index 1 stop at the first comma and take StringExpression from 'a'.
            // Too few commas yields ErrorExpression. Only the argument's first node is read, and
            // since every argument was already checked as non-empty, a node always follows the
            // chosen comma.
            if (Node.Nodes.Count > 0)
            {
                PanExpressionTreeNode RememberNode = (PanExpressionTreeNode)Node.Nodes[0];
                int CommaCount = 0;
                while (RememberNode != null && CommaCount < ParameterIndex)
                {
                    if (RememberNode.ExpressionValueType == PanExpressionValueType.CommaExpression)
                    {
                        CommaCount++;
                    }
                    if (CommaCount < ParameterIndex)
                    {
                        RememberNode = (PanExpressionTreeNode)RememberNode.NextNode;
                    }
                }
                Node.ExpressionValueType = CommaCount == ParameterIndex ? (ParameterIndex > 0 ? (PanExpressionTreeNode)RememberNode.NextNode : RememberNode).ExpressionValueType : PanExpressionValueType.ErrorExpression;
            }
        }

        /// <summary>
        /// 校验根节点
        /// </summary>
        private void ValidateFromRoot()
        {
            // The root is typed like any bracket group; the result goes both into the field
            // IsLegalExpression compares with the allowed types and onto the root node itself.
            _ThisExpressionType = GetBracketType(ExpressionTreeRoot);
            ExpressionTreeRoot.ExpressionValueType = ThisExpressionType;
        }

        /// <summary>
        /// 获取指定index前逗号的个数
        /// </summary>
        /// <param name="ParentNode"></param>
        /// <param name="Index"></param>
        /// <returns></returns>
        private int GetCommaIndex(PanExpressionTreeNode ParentNode, int Index)
        {
            // Returns the child position of the Index-th comma, counting from 1, or -1 when there
            // are fewer. Example: children a , b , c with Index 2 return 3. The IIF rendering uses
            // it to slice the argument ranges.
            int Count = ParentNode.Nodes.Count;
            for (int i = 0; i < Count; i++)
            {
                if (((PanExpressionTreeNode)ParentNode.Nodes[i]).ExpressionValueType == PanExpressionValueType.CommaExpression)
                {
                    Index--;
                }
                if (Index == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// 括弧的类型
        /// </summary>
        /// <param name="ParentNode"></param>
        /// <returns></returns>
        private PanExpressionValueType GetBracketType(PanExpressionTreeNode ParentNode)
        {
            // Types a bracket group in stages: every untyped child and every function child is
            // typed first, then the AND/OR alternation is checked, then any comma fails the group,
            // because commas belong only in function argument lists, which ValidateFunction
            // handles without calling this method on the function node. A group with any boolean
            // part is BoolExpression; otherwise the first value-typed child decides. An empty
            // group is ErrorExpression.
            ParentNode.IsBracket = true;
            if (ParentNode.Nodes.Count == 0)
                return PanExpressionValueType.ErrorExpression;
            foreach (PanExpressionTreeNode oneNode in ParentNode.Nodes)
            {
                if (oneNode.ExpressionValueType == PanExpressionValueType.ErrorExpression)
                {
                    CheckChildren(oneNode);
                }
                if (IsBracketFunction(oneNode.Text))
                {
                    ValidateFunction(oneNode);
                }
            }
            // Conditions (BoolExpression or NullValueExpression) and AND/OR must alternate,
            // beginning with a condition: two conditions in a row, or an AND/OR with no condition
            // before it, make the group ErrorExpression. A trailing AND/OR is not caught here;
            // AndOrAnalysis leaves an empty group after it, which is reported instead.
            bool hasLogicOperator = false;
            foreach (PanExpressionTreeNode oneNode in ParentNode.Nodes)
            {
                switch (oneNode.ExpressionValueType)
                {
                    case PanExpressionValueType.BoolExpression:
                    case PanExpressionValueType.NullValueExpression:
                        if (hasLogicOperator)
                        {
                            return PanExpressionValueType.ErrorExpression;
                        }
                        hasLogicOperator = true;
                        break;
                    case PanExpressionValueType.AndOrExpression:
                        if (hasLogicOperator)
                        {
                            hasLogicOperator = false;
                        }
                        else
                        {
                            return PanExpressionValueType.ErrorExpression;
                        }
                        break;
                }
            }

            foreach (PanExpressionTreeNode oneNode in ParentNode.Nodes)
            {
                if (oneNode.ExpressionValueType == PanExpressionValueType.CommaExpression)
                {
                    return PanExpressionValueType.ErrorExpression;
                }
            }

            // Any comparison or logical part makes the whole group boolean, so a = b + 1 is
            // BoolExpression even though it also contains numbers.
            foreach (PanExpressionTreeNode oneNode in ParentNode.Nodes)
            {
                switch (oneNode.ExpressionValueType)
                {
                    case PanExpressionValueType.BoolExpression:
                    case PanExpressionValueType.AndOrExpression:
                    case PanExpressionValueType.WhetherEqualExpression:
                    case PanExpressionValueType.EqualUnequalExpression:
                        return PanExpressionValueType.BoolExpression;
                }
            }
            // Without a boolean part, the first value-typed child in order wins: ( 1 + 2 ) is
            // NumberExpression and ( 'a' + 'b' ) is StringExpression, while operators are skipped
            // by this scan.
            foreach (PanExpressionTreeNode oneNode in ParentNode.Nodes)
            {
                switch (oneNode.ExpressionValueType)
                {
                    case PanExpressionValueType.DateExpression:
                        return PanExpressionValueType.DateExpression;
                    case PanExpressionValueType.NullValueExpression:
                        return PanExpressionValueType.NullValueExpression;
                    case PanExpressionValueType.TimeExpression:
                        return PanExpressionValueType.TimeExpression;
                    case PanExpressionValueType.StringExpression:
                        return PanExpressionValueType.StringExpression;
                    case PanExpressionValueType.NumberExpression:
                        return PanExpressionValueType.NumberExpression;
                }
            }
            return PanExpressionValueType.ErrorExpression;
        }

        /// <summary>
        /// 添加错误提示
        /// </summary>
        /// <param name="ErrorString">错误字符串</param>
        /// <param name="ErrorNode">错误节点</param>
        private void AddExpressionError(string ErrorString, PanExpressionTreeNode ErrorNode)
        {
            // Keeps only the first error per node; later errors for the same node are dropped from
            // both tables. ErrorCollection receives the message prefixed with the node's start
            // offset, so a node starting at offset 12 gives "12: " followed by the message, while
            // ErrorTreeNodes maps the node to the bare message.
            if (ErrorTreeNodes.ContainsKey(ErrorNode) == false)
            {
                string key = ErrorNode.StartIndex.ToString() + ": " + ErrorString;
                ErrorCollection.Add(key);
                ErrorTreeNodes.Add(ErrorNode, ErrorString);
            }
        }

        /// <summary>
        /// Returns the bare messages without offsets; the order follows Hashtable enumeration,
        /// which does not keep the order the errors were added in.
        /// </summary>
        public List<string> GetAllErrors()
        {
            List<string> errors = new List<string>();
            foreach( PanExpressionTreeNode oneNode in ErrorTreeNodes.Keys)
                errors.Add((string)ErrorTreeNodes[oneNode]);
            return errors;
        }

        /// <summary>
        /// Returns the offset-prefixed messages in the order they were recorded, one per line, or
        /// an empty string when the last validation recorded none.
        /// </summary>
        public string GetErrors()
        {
            StringBuilder AllError = new StringBuilder();
            foreach (string Item in ErrorCollection)
            {
                AllError.AppendLine(Item);
            }
            return AllError.ToString();
        }

        /// <summary>
        /// 校验函数节点
        /// </summary>
        /// <param name="ParentNode"></param>
        private void ValidateFunction(PanExpressionTreeNode ParentNode)
        {
            // Types a function node: first its children (bracket groups, untyped words and nested
            // functions) while counting commas, then it checks that the function may run under
            // RunType, then it tries each use type in order and keeps the first whose argument
            // count and arguments fit. The node's type comes from that use type, either fixed or
            // taken from one argument.
            int CommaCount = 0;
            foreach (PanExpressionTreeNode oneNode in ParentNode.Nodes)
            {
                if (oneNode.Text == "()")
                {
                    oneNode.ExpressionValueType = GetBracketType(oneNode);
                }
                if (oneNode.ExpressionValueType == PanExpressionValueType.CommaExpression)
                {
                    CommaCount++;
                }
                if (oneNode.ExpressionValueType == PanExpressionValueType.ErrorExpression)
                {
                    CheckChildren(oneNode);
                }
                if (IsBracketFunction(oneNode.Text))
                {
                    ValidateFunction(oneNode);
                }
            }
            PanExpressionFunction Function = FunctionCollection.GetFunction(ParentNode.Text);
            // A function not permitted for the run type gets one error and keeps ErrorExpression;
            // DBWhere additionally needs UseInDBWhere. Any run type not listed in this switch
            // skips the check.
            switch (RunType)
            {
                case PanExpressionRunType.Client:
                    if (Function.RunClient == false)
                    {
                        AddExpressionError("函数 " + ParentNode.Text + " 不允许运行在客户端.RunType=" + RunType.MainName(), ParentNode);
                        return;
                    }
                    break;
                case PanExpressionRunType.DB:
                    if (Function.RunDB == false)
                    {
                        AddExpressionError("函数 " + ParentNode.Text + " 不允许运行在数据库服务器端.RunType=" + RunType.MainName(), ParentNode);
                        return;
                    }
                    break;
                case PanExpressionRunType.DBWhere:
                    if (Function.RunDB == false || Function.UseInDBWhere == false)
                    {
                        AddExpressionError("函数 " + ParentNode.Text + " 不允许运行在数据库服务器端的SQL过滤语句中.RunType=" + RunType.MainName(), ParentNode);
                        return;
                    }
                    break;
                case PanExpressionRunType.Server:
                    if (Function.RunServer == false)
                    {
                        AddExpressionError("函数 " + ParentNode.Text + " 不允许运行在应用服务器端.RunType=" + RunType.MainName(), ParentNode);
                        return;
                    }
                    break;
            }

            ParentNode.Function = Function;
            // UseTypeCount shapes the messages: with exactly one use type each failing argument
            // gets its own error, while with several a failure just moves on to the next use type.
            int UseTypeCount = Function.UseTypes.Length;
            foreach (PanExpressionFunctionUseType useType in Function.UseTypes)
            {
                if (ParentNode.ExpressionValueType == PanExpressionValueType.ErrorExpression)
                {
                    // The argument count is 0 for an empty list and commas + 1 otherwise, so F()
                    // counts 0 and F(a, b) counts 2; use types whose ParamNumber rejects that
                    // count are skipped.
                    if (useType.ParamNumber(ParentNode.Nodes.Count == 0 ? 0 : (CommaCount + 1)) == false)
                    {
                        continue;
                    }
                    //check parameters
                    if (useType.ParamNumber(0) == false)
                    {
                        // Reached for a use type that takes arguments (ParamNumber(0) false); a
                        // use type that accepts zero arguments is instead taken directly with its
                        // fixed return type. CommaRember holds each comma's child position
                        // followed by the child count as an end marker: children a , 'x' give [1,
                        // 3], so argument 0 spans 0..0 and argument 1 spans 2..2.
                        int[] CommaRember = new int[CommaCount + 1];
                        int CommaIndex = 0;
                        foreach (PanExpressionTreeNode oneNode in ParentNode.Nodes)
                        {
                            if (oneNode.ExpressionValueType == PanExpressionValueType.CommaExpression)
                            {
                                CommaRember[CommaIndex] = oneNode.Index;
                                CommaIndex++;
                            }
                        }
                        CommaRember[CommaIndex] = ParentNode.Nodes.Count;
                        bool validatedParam = true;
                        for (int i = 0; i < CommaCount + 1; i++)
                        {
                            int begin = i == 0 ? 0 : CommaRember[i - 1] + 1;
                            int end = CommaRember[i] - 1;
                            // ValidateParam sits on the left of the non-short-circuit &, so every
                            // argument is checked and can record its own errors even after an
                            // earlier one failed.
                            validatedParam = ValidateParam(useType, ParentNode, i, begin, end) & validatedParam;
                            if (UseTypeCount == 1 && !validatedParam)
                            {
                                int showIndex = i + 1;
                                // The error goes on the argument's first node when one exists; for
                                // an empty last argument, as in F(a, ), it goes on the function
                                // node.
                                PanExpressionTreeNode parameterNode = begin < ParentNode.Nodes.Count ? (PanExpressionTreeNode)ParentNode.Nodes[begin] : null;
                                if(parameterNode != null)
                                    AddExpressionError("函数 " + ParentNode.Text + " 的第 " + showIndex.ToString() + " 个参数错误" ,parameterNode);
                                else
                                    AddExpressionError("函数 " + ParentNode.Text + " 没有设置第 " + showIndex.ToString() + " 个参数" ,ParentNode);
                            }
                        }

                        if (validatedParam)
                        {
                            ParentNode.UseType = useType;
                            // -1 means a fixed return type; any other value is the position of the
                            // argument whose type the function returns.
                            if (useType.ReturnParameterType == -1)
                            {
                                ParentNode.ExpressionValueType = useType.ReturnValueType;
                            }
                            else
                            {
                                ConfirmFunctionNodeTypeAtLast(ParentNode, useType.ReturnParameterType);
                            }
                            return;
                        }
                    }
                    else
                    {
                        ParentNode.UseType = useType;
                        ParentNode.ExpressionValueType = useType.ReturnValueType;
                        return;
                    }
                }
            }
            // Reached whenever the loop ends without returning, meaning no use type matched the
            // argument count and argument types.
            AddExpressionError(ParentNode.Text + "参数设置错误", ParentNode);
        }

        /// <summary>
        /// Checks one argument, the children begin..end inclusive, against parameter ParamIndex of
        /// a use type. The argument is BoolExpression if any part is a condition, comparison or
        /// AND/OR; otherwise the last value-typed part decides, so a + 1 with a numeric field a is
        /// NumberExpression. On failure the function node is set back to ErrorExpression, which
        /// lets ValidateFunction go on to the next use type.
        /// </summary>
        private bool ValidateParam(PanExpressionFunctionUseType UseType, PanExpressionTreeNode ParentNode, int ParamIndex, int begin, int end)
        {
            // end < begin happens for an empty argument, as between two adjacent commas or after a
            // trailing comma.
            if (end < begin)
            {
                ParentNode.ExpressionValueType = PanExpressionValueType.ErrorExpression;
                AddExpressionError(ParentNode.Text + "逗号前参数不能为空.", ParentNode);
                return false;
            }

            PanExpressionValueType ParamType = PanExpressionValueType.ErrorExpression;
            //只要有一个运算符即为布尔表达式
            for (int i = begin; i <= end; i++)
            {
                PanExpressionTreeNode Node = (PanExpressionTreeNode)ParentNode.Nodes[i];
                switch (Node.ExpressionValueType)
                {
                    case PanExpressionValueType.BoolExpression:
                    case PanExpressionValueType.AndOrExpression:
                    case PanExpressionValueType.WhetherEqualExpression:
                    case PanExpressionValueType.EqualUnequalExpression:
                        ParamType = PanExpressionValueType.BoolExpression;
                        break;
                }
            }
            if (ParamType == PanExpressionValueType.ErrorExpression)
            {
                for (int i = begin; i <= end; i++)
                {
                    PanExpressionValueType ExpressType = ((PanExpressionTreeNode)ParentNode.Nodes[i]).ExpressionValueType;
                    if (ExpressType == PanExpressionValueType.NullValueExpression)
                    {
                        ParamType = PanExpressionValueType.NullValueExpression;
                    }
                    if (ExpressType == PanExpressionValueType.DateExpression)
                    {
                        ParamType = PanExpressionValueType.DateExpression;
                    }
                    if (ExpressType == PanExpressionValueType.TimeExpression)
                    {
                        ParamType = PanExpressionValueType.TimeExpression;
                    }
                    if (ExpressType == PanExpressionValueType.StringExpression)
                    {
                        ParamType = PanExpressionValueType.StringExpression;
                    }
                    if (ExpressType == PanExpressionValueType.NumberExpression)
                    {
                        ParamType = PanExpressionValueType.NumberExpression;
                    }
                }
            }
            // isField holds only for a single-node argument naming a Field or Field_Xid variable;
            // isDataSet looks only at the first node, which must be a quoted name matching one of
            // the data sets.
            bool isField = end == begin && IsField(ParentNode.Nodes[begin].Text);
            bool isDataSet = IsDataSet(ParentNode.Nodes[begin].Text);
            if (UseType.CheckThisParam(ParamIndex, ParamType, isField, isDataSet) == false)
            {
                ParentNode.ExpressionValueType = PanExpressionValueType.ErrorExpression;
                return false;
            }
            // A parameter declared as a field must consist of exactly one node that names a field;
            // anything longer fails in CheckDatabaseUnit.
            if (UseType.Parameters[ParamIndex].IsField == true)
            {
                string NodeText = ParentNode.Nodes[begin].Text;
                if (CheckDatabaseUnit(end - begin + 1, NodeText) == false)
                {
                    ParentNode.ExpressionValueType = PanExpressionValueType.ErrorExpression;
                    return false;
                }
            }

            // A parameter declared as an executive must be a quoted name found in the client or
            // server executive list for the current run type; under any other run type it never
            // matches.
            if (UseType.Parameters[ParamIndex].IsExecutive == true)
            {
                string NodeText = ParentNode.Nodes[begin].Text;
                if (IsExecutive(NodeText) == false)
                {
                    ParentNode.ExpressionValueType = PanExpressionValueType.ErrorExpression;
                    AddExpressionError("函数 " + ParentNode.Text + " 的第 " + ParamIndex.ToString() + " 个参数必须为处理功能的名称, 且处理功能必须定义为运行在" + (RunType == PanExpressionRunType.Client ? "客户端" : "服务器端"), ParentNode);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 检查“.”字段是否合法
        /// 格式：0标准字段或变量，1.XID
        /// </summary>
        /// <param name="NodeText"></param>
        /// <returns></returns>
        private bool CheckDatabaseUnit(int NodeCount, string NodeText)
        {
            // Accepts only a one-node argument that resolves to a Field or Field_Xid variable;
            // every longer node count returns false.
            if (NodeCount == 1)
            {
                return IsField(NodeText);
            }

            return false;
        }

        /// <summary>
        /// 检查子节点
        /// </summary>
        /// <param name="ParentNode"></param>
        private void CheckChildren(PanExpressionTreeNode ParentNode)
        {
            // Types a node still marked ErrorExpression: bracket groups through GetBracketType,
            // text wrapped in single quotes as StringExpression, text accepted by decimal.TryParse
            // under the current culture as NumberExpression, and anything else through the
            // operator map and variable lookup. Node text is never empty here because the
            // tokenizer drops blank words, so Substring(0, 1) always has a character to read.
            string NodeText = ParentNode.Text;
            if (NodeText == "()")
            {
                ParentNode.ExpressionValueType = GetBracketType(ParentNode);
            }
            else
            {
                if (NodeText.Substring(0, 1) == "'" && NodeText.Substring(NodeText.Length - 1, 1) == "'")
                {
                    ParentNode.ExpressionValueType = PanExpressionValueType.StringExpression;
                }
                else
                {
                    decimal d = 0;
                    if (decimal.TryParse(NodeText, out d) == true)
                    {
                        ParentNode.ExpressionValueType = PanExpressionValueType.NumberExpression;
                    }
                    else
                    {
                        PanExpressionValueType FieldType = GetExpressionValueType(NodeText, 0, ParentNode);
                        if (FieldType == PanExpressionValueType.ErrorExpression)
                        {
                            ParentNode.ExpressionValueType = PanExpressionValueType.ErrorExpression;
                        }
                        else
                        {
                            ParentNode.ExpressionValueType = FieldType;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 取得括弧对中的相应下标
        /// </summary>
        private int GetBracketEndIndex(int StartIndex)
        {
            // Scans forward from the word after StartIndex with a depth that starts at 1 and
            // returns the index where it drops to 0, or -1 if the brackets never balance. Example:
            // words ( a ( b ) ) from index 0 give 5. The scan is not limited to the caller's
            // EndIndex, but a balanced inner pair always closes before it.
            int i = StartIndex + 1;
            int BracketIndex = 1;
            int EndIndex = -1;
            int Count = ExpressionWords.Count;
            while (i < Count)
            {
                string OneWord = ExpressionWords[i];
                if (OneWord.Equals("("))
                {
                    BracketIndex++;
                }
                if (OneWord.Equals(")"))
                {
                    BracketIndex--;
                }
                if (BracketIndex == 0)
                {
                    EndIndex = i;
                    // Setting i to Count ends the loop right after the match without a break.
                    i = Count;
                }
                i++;
            }
            return EndIndex;
        }

        private static StringCollection _BracketFunctions = null;
        /// <summary>
        /// Upper-cased names of all functions, so IsBracketFunction matches a name in any letter
        /// case; built once under the shared lock from FunctionCollection.
        /// </summary>
        private static StringCollection BracketFunctions
        {
            get
            {
                lock (LockLoader)
                {
                    if (_BracketFunctions == null)
                    {
                        _BracketFunctions = new StringCollection();
                        foreach (PanExpressionFunction oneFunc in FunctionCollection.Functions)
                        {
                            _BracketFunctions.Add(oneFunc.Name.ToUpper());
                        }
                    }
                    return _BracketFunctions;
                }
            }
        }
        /// <summary>
        /// A word counts as a function name whenever it matches here, whether or not a bracket
        /// follows it; BuildTree, GetBracketType and ConvertSpecialFunction all rely on this test.
        /// </summary>
        private bool IsBracketFunction(string FunctionString)
        {
            FunctionString = FunctionString.ToUpper();
            return BracketFunctions.Contains(FunctionString);
        }

        #endregion
        #region 变量初始化
        /// <summary>
        /// Resets only the per-call results; ExpressionVariables, AllPanDataSet, NeedReturnType and
        /// the run type are left alone here and are replaced later in Validate only for a non-blank
        /// expression.
        /// </summary>
        private void BeforeValidate()
        {
            _ThisExpressionType = PanExpressionValueType.NullExpression;
            ExpressionTreeRoot = new PanExpressionTreeNode();
            ExpressionWords = new StringCollection();
            ExpressionWordPositions = new ArrayList();
            ErrorCollection = new StringCollection();
            ErrorTreeNodes = new Hashtable();
            UsedParameters = new StringCollection();
            UsedVariables = new List<PanExpressionVariable>();
        }
        #endregion
        #region --各种运算符和函数的校验类型--
        private static Hashtable _ExpressionValueType;
        /// <summary>
        /// Maps a word to its type: every operator whose configured type is not ErrorExpression,
        /// keyed by its name as written in the XML, plus every function name upper-cased with
        /// ErrorExpression, which leaves function words untyped until ValidateFunction.
        /// Hashtable.Add throws on a repeated key, so a name listed twice, or an operator written
        /// exactly as a function's upper-cased name, makes the first access fail.
        /// </summary>
        private static Hashtable ExpressionValueType
        {
            get
            {
                lock (LockLoader)
                {
                    if (_ExpressionValueType == null)
                    {
                        _ExpressionValueType = new Hashtable();
                        foreach (PanExpressionOperator oneOperator in OperatorCollection.Operators)
                        {
                            if (oneOperator.Type != PanExpressionValueType.ErrorExpression)
                            {
                                _ExpressionValueType.Add(oneOperator.Name, oneOperator.Type);
                            }
                        }
                        foreach (PanExpressionFunction oneFunction in FunctionCollection.Functions)
                        {
                            _ExpressionValueType.Add(oneFunction.Name.ToUpper(), PanExpressionValueType.ErrorExpression);
                        }
                    }
                    return _ExpressionValueType;
                }
            }
        }
        #endregion
        #region 获取类型
        private PanExpressionValueType GetExpressionValueType(string ExpressionString,
            int Position, PanExpressionTreeNode node)
        {
            // The map is searched with the trimmed, upper-cased word; when that gives nothing or
            // ErrorExpression, the word is resolved as a variable instead. Literals such as 12 or
            // 'abc' find neither unless a variable has that name, and stay ErrorExpression until
            // CheckChildren types them.
            object OpType = ExpressionValueType[ExpressionString.Trim().ToUpper()];
            PanExpressionValueType Value = OpType == null ? PanExpressionValueType.ErrorExpression : (PanExpressionValueType)OpType;
            if (Value == PanExpressionValueType.ErrorExpression)
            {
                // The variable lookup uses the untrimmed word, unlike the map lookup above; the
                // node's Variable is assigned even when null, and the renderers read it later.
                PanExpressionVariable variable = ExpressionVariables[ExpressionString];
                node.Variable = variable;
                if (variable != null)
                    Value = variable.ValueType;
            }
            return Value;
        }

        /// <summary>
        /// True only when the text names a variable of type Field or Field_Xid in the current
        /// variable collection; parameters and other variables give false.
        /// </summary>
        public bool IsField(string NodeText)
        {
            PanExpressionVariable panVariable = ExpressionVariables[NodeText];
            return panVariable != null && (panVariable.VariableType == PanExpressionVariableType.Field || panVariable.VariableType == PanExpressionVariableType.Field_Xid);
        }

        /// <summary>
        /// Requires a quoted name longer than the two quotes, strips them and looks the name up in
        /// the run type's executive list; DB, DBWhere and any other run type give false.
        /// </summary>
        public bool IsExecutive(string nodeText)
        {
            if (nodeText.Length > 2)
            {
                if (nodeText.StartsWith("'") && nodeText.EndsWith("'"))
                {
                    string name = nodeText.Substring(1, nodeText.Length - 2);
                    switch (RunType)
                    {
                        case PanExpressionRunType.Client:
                            return ClientExecutiveList.Contains(name);
                        case PanExpressionRunType.Server:
                            return ServerExecutiveList.Contains(name);
                        default:
                            return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Only a quoted word can name a data set; the quotes are removed and the inner text is
        /// compared with each non-null data set's name through StringProecss.IsSame.
        /// </summary>
        private bool IsDataSet(string NodeText)
        {
            if (IsStaticString(NodeText))
            {
                if (AllPanDataSet != null)
                {
                    foreach (PanExpressionDataSet panDataSet in AllPanDataSet)
                    {
                        if (panDataSet != null)
                        {
                            if (AlveLix.StringProecss.IsSame(panDataSet.Name,
                                NodeText.Substring(1, NodeText.Length - 2), false))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        private bool IsStaticString(string NodeText)
        {
            return NodeText[0].ToString() == "'" && NodeText[NodeText.Length - 1].ToString() == "'";
        }

        private PanExpressionValueType GetFieldType(string NodeText)
        {
            PanExpressionVariable variable = ExpressionVariables[NodeText];
            if (variable != null && (variable.VariableType == PanExpressionVariableType.Field || variable.VariableType == PanExpressionVariableType.Field_Xid))
            {
                return variable.ValueType;
            }
            else
            {
                return PanExpressionValueType.ErrorExpression;
            }
        }
        #endregion
        #region 验证表达式基本信息
        /// <summary>
        /// 表达式不能为Null
        /// </summary>
        /// <param name="Expression"></param>
        /// <returns></returns>
        private bool IsNotNullOrBlank(string Expression)
        {
            return Expression != null && Expression.Trim().Length != 0;
        }
        /// <summary>
        /// 分析表达式后得到的词集合
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        public StringCollection GetWords(string expression)
        {
            // Tokenizes without validating: it replaces the word lists and creates the tree root
            // and error tables only when missing, because the tokenizer may record an
            // unclosed-string error on the root. Earlier errors are kept, and the collection
            // returned is the instance's own list, which a later Validate replaces rather than
            // clears.
            ExpressionWords = new StringCollection();
            ExpressionWordPositions = new ArrayList();
            if (ExpressionTreeRoot == null)
                ExpressionTreeRoot = new PanExpressionTreeNode();
            if (ErrorCollection == null)
                ErrorCollection = new StringCollection();
            if (ErrorTreeNodes == null)
                ErrorTreeNodes = new Hashtable();
            SeparateExpressionString(expression);
            return ExpressionWords;
        }
        /// <summary>
        /// 分析表达式
        /// </summary>
        /// <param name="ExpressionString"></param>
        private void SeparateExpressionString(string ExpressionString)
        {
            // Splits the text into words in one left-to-right pass, recording each word's start
            // offset in the parallel ExpressionWordPositions list. Outside quotes a two-character
            // operator is tried before a one-character one, so if both > and >= are operators,
            // a>=b gives a, >=, b. Spaces and newlines end a word and are not kept. A single quote
            // opens a literal that runs to the next single quote, a doubled quote staying inside
            // it, so 'it''s' is one word.
            string ExpStr = ExpressionString;
            StringBuilder word = new StringBuilder();
            int i = 0;
            bool parsedString = false;
            int Length = ExpStr.Length;
            string tmpChar = "";
            bool startParseString = false;
            while (i < Length)
            {
                if (!startParseString)
                {
                    bool hasBlankSplit = false;
                    // The pair test needs two characters left. hasBlankSplit is true when the pair
                    // starts the text or follows a space and also ends the text or precedes a
                    // space; the end-of-text test comes first, so ExpStr[i + 2] is never read past
                    // the end.
                    if (i < Length - 1)
                    {
                        tmpChar = char.ToString(ExpStr[i]) + char.ToString(ExpStr[i + 1]);

                        hasBlankSplit = (i == 0 || ExpStr[i - 1] == ' ') && (i == Length - 2 || ExpStr[i + 2] == ' ');
                        if (IsOperator(tmpChar, hasBlankSplit))
                        {
                            // The pending word is flushed before the operator so the word list
                            // keeps text order; its offset is i minus its length because it ended
                            // just before i.
                            RememberThisWord(ExpressionWords, word, i - word.Length);
                            RememberThisWord(ExpressionWords, tmpChar, i);
                            i += 2;
                            word = new StringBuilder();
                            continue;
                        }
                    }
                    tmpChar = char.ToString(ExpStr[i]);
                    hasBlankSplit = (i == 0 || ExpStr[i - 1] == ' ') && (i == Length - 1 || ExpStr[i + 1] == ' ');
                    if (IsOperator(tmpChar, hasBlankSplit))
                    {
                        RememberThisWord(ExpressionWords, word, i - word.Length);
                        RememberThisWord(ExpressionWords, tmpChar, i);
                        i++;
                        word = new StringBuilder();
                    }
                    else
                    {
                        tmpChar = char.ToString(ExpStr[i]);
                        // Only space and newline separate words; tabs and carriage returns stay
                        // inside a word unless the trim in RememberThisWord removes them from its
                        // ends.
                        if (tmpChar == " " || tmpChar == "\n")//分隔符
                        {
                            RememberThisWord(ExpressionWords, word, i - word.Length);
                            i++;
                            word = new StringBuilder();
                        }
                        else
                        {
                            tmpChar = char.ToString(ExpStr[i]);
                            // A quote also ends any word in progress, so abc'x' yields abc and 'x'
                            // as two words.
                            if (tmpChar == "\'")
                            {
                                startParseString = true;
                                RememberThisWord(ExpressionWords, word, i - word.Length);
                                word = new StringBuilder();
                                word.Append(ExpStr[i]);
                                i++;
                                // parsedString is true exactly while a literal is open; after the
                                // loop it detects a missing closing quote.
                                parsedString = !parsedString;
                            }
                            else
                            {
                                word.Append(ExpStr[i]);
                                i++;
                            }
                        }
                    }
                }
                else
                {
                    tmpChar = char.ToString(ExpStr[i]);
                    if (tmpChar == "\'")
                    {
                        string nextChar = i + 1 >= Length ? "" : char.ToString(ExpStr[i + 1]);
                        // Inside a literal a doubled quote is an escaped quote and both characters
                        // are kept; a single quote closes the literal and emits it as one word,
                        // quotes included.
                        if (parsedString && nextChar == "'")
                        {
                            word.Append(ExpStr[i]);
                            word.Append(ExpStr[i + 1]);
                            i++;
                            i++;
                        }
                        else
                        {
                            startParseString = false;
                            word.Append(ExpStr[i]);
                            parsedString = !parsedString;
                            RememberThisWord(ExpressionWords, word, i - word.Length);
                            i++;
                            word = new StringBuilder();
                        }
                    }
                    else
                    {
                        word.Append(ExpStr[i]);
                        i++;
                    }
                }
            }
            //最后对单引号多的处理
            if (parsedString)
            {
                // An unclosed literal is reported on the root, and the text read so far, opening
                // quote included, is still emitted as the last word.
                AddExpressionError("最后字符串没有闭合", ExpressionTreeRoot);
            }
            RememberThisWord(ExpressionWords, word, i - word.Length);
        }
        /// <summary>
        /// 将分析的字符加入词集合中
        /// </summary>
        /// <param name="ExpressionWords"></param>
        /// <param name="word"></param>
        /// <param name="position"></param>
        private void RememberThisWord(StringCollection ExpressionWords, StringBuilder word, int position)
        {
            RememberThisWord(ExpressionWords, word.ToString(), position);
        }

        private void RememberThisWord(StringCollection ExpressionWords, string word, int position)
        {
            // Blank words are dropped and kept words are trimmed, and a position is added only
            // with a word, so the word and position lists keep the same length; the stored
            // position is where the untrimmed text started.
            if (word.ToString().Trim().Length != 0)
            {
                ExpressionWords.Add(word.ToString().Trim());
                ExpressionWordPositions.Add(position);
            }
        }
        #endregion
        #region 将Node树转化为字符串
        /// <summary>
        /// Renders the current tree as SQL-style text for the database type in
        /// SimpleExpressionStaticFunction.DBType, translating the special functions and resolving
        /// variables through their run strings. As a side effect it records every parameter and
        /// variable it meets, so GetUsedVariables and ParameterXmlString reflect the expression
        /// only after a rendering call.
        /// </summary>
        public string ToExpression()
        {
            StringBuilder ExpressionString = new StringBuilder();
            ToExpression(ExpressionTreeRoot, ExpressionString);
            return ExpressionString.ToString();
        }

        /// <summary>
        /// Renders the tree with fields as their TrueName, other variables by Name, and operators
        /// and literals as written, without dialect translation; it also fills the used lists.
        /// </summary>
        public string ToPanSqlExpression()
        {
            StringBuilder ExpressionString = new StringBuilder();
            ToPanSqlExpression(ExpressionTreeRoot, ExpressionString);
            return ExpressionString.ToString();
        }

        private void ToExpression(PanExpressionTreeNode ParentNode, StringBuilder ExpressionString)
        {
            int Count = ParentNode.Nodes.Count;
            if (Count != 0)
            {
                ToExpression(ParentNode, ExpressionString, 0, Count - 1);
            }
        }

        private void ToPanSqlExpression(PanExpressionTreeNode ParentNode, StringBuilder ExpressionString)
        {
            int Count = ParentNode.Nodes.Count;
            if (Count != 0)
            {
                ToPanSqlExpression(ParentNode, ExpressionString, 0, Count - 1);
            }
        }
        #endregion
        #region 表达式中所使用变量和参数
        /// <summary>
        /// Lists parameter names collected by the rendering methods; it is empty after Validate
        /// until ToExpression, ToPanSqlExpression or ToExpressionWithFieldSpecialProcess has run.
        /// </summary>
        public StringCollection GetUsedParameters()
        {
            return UsedParameters;
        }
        /// <summary>
        /// TrueName of each Parameter variable in the used list, in the order first met while
        /// rendering.
        /// </summary>
        public List<string> GetUsedParameterTrueNames()
        {
            List<string> parameters = new List<string>();
            foreach (PanExpressionVariable oneVariable in UsedVariables)
            {
                if (oneVariable.VariableType == PanExpressionVariableType.Parameter)
                    parameters.Add(oneVariable.TrueName);
            }
            return parameters;
        }

        public List<PanExpressionVariable> GetUsedVariables()
        {
            return UsedVariables;
        }
        /// <summary>
        /// Keeps each variable once, compared with ==, in first-seen order, even though the
        /// renderers may meet the same variable many times.
        /// </summary>
        private void AddUsedVariable(PanExpressionVariable Variable)
        {
            foreach (PanExpressionVariable oneVariable in UsedVariables)
            {
                if (oneVariable == Variable)
                    return;
            }
            UsedVariables.Add(Variable);
        }
        /// <summary>
        /// Name, not TrueName, of each used Field or Field_Xid variable; GetUsedFieldTrueNames
        /// returns the TrueName for the same entries.
        /// </summary>
        public List<string> GetUsedFields()
        {
            List<string> fields = new List<string>();
            foreach (PanExpressionVariable oneVariable in UsedVariables)
            {
                if (oneVariable.VariableType == PanExpressionVariableType.Field || oneVariable.VariableType == PanExpressionVariableType.Field_Xid)
                    fields.Add(oneVariable.Name);
            }
            return fields;
        }
        public List<string> GetUsedFieldTrueNames()
        {
            List<string> fields = new List<string>();
            foreach (PanExpressionVariable oneVariable in UsedVariables)
            {
                if (oneVariable.VariableType == PanExpressionVariableType.Field || oneVariable.VariableType == PanExpressionVariableType.Field_Xid)
                    fields.Add(oneVariable.TrueName);
            }
            return fields;
        }
        #endregion

        /// <summary>
        /// Builds an XML document rooted at SideParameter with one Parameter element per used
        /// parameter or field variable, carrying Name, FieldName and Type attributes. Type maps the
        /// value type to bool, string, decimal, date or time and is empty for any other type. It
        /// reads UsedVariables, so unless a rendering method has run since the last Validate, the
        /// root element has no Parameter children.
        /// </summary>
        public string ParameterXmlString()
        {
            System.Xml.XmlDocument ParameterXml = new System.Xml.XmlDocument();
            ParameterXml.LoadXml(@"<?xml version=""1.0"" encoding=""utf-8"" ?><SideParameter></SideParameter>");
            System.Xml.XmlNode ParameterDocument = ParameterXml.DocumentElement;
            foreach (PanExpressionVariable oneVariable in UsedVariables)
            {
                switch (oneVariable.VariableType)
                {
                    case PanExpressionVariableType.Parameter:
                    case PanExpressionVariableType.Field:
                    case PanExpressionVariableType.Field_Xid:
                        string varableName = oneVariable.ConvertToRunStringWithoutAt(true, IsFilter);
                        string fieldName = oneVariable.GetFieldName();
                        string type = string.Empty;
                        switch (oneVariable.ValueType)
                        {
                            case PanExpressionValueType.BoolExpression:
                                type = "bool";
                                break;
                            case PanExpressionValueType.StringExpression:
                                type = "string";
                                break;
                            case PanExpressionValueType.NumberExpression:
                                type = "decimal";
                                break;
                            case PanExpressionValueType.DateExpression:
                                type = "date";
                                break;
                            case PanExpressionValueType.TimeExpression:
                                type = "time";
                                break;
                        }
                        System.Xml.XmlNode root = AlveLix.XmlOperateCollection.AddXmlChildNode("Parameter", ParameterDocument, ParameterXml);
                        AlveLix.XmlOperateCollection.AddXmlAttribute("Name", varableName, root, ParameterXml);
                        AlveLix.XmlOperateCollection.AddXmlAttribute("FieldName", fieldName, root, ParameterXml);
                        AlveLix.XmlOperateCollection.AddXmlAttribute("Type", type, root, ParameterXml);
                        break;
                }
            }

            return ParameterXml.DocumentElement.OuterXml;
        }

        private void AddUsedParameter(string NewParameter)
        {
            OperateCollection.AddCollection(NewParameter, UsedParameters, true, true);
        }

        public string ToExpressionWithFieldSpecialProcess()
        {
            // Renders the tree as C#-style code text rather than SQL, recording the used
            // parameters and variables on the way.
            return ToExpressionWithFieldSpecialProcess(ExpressionTreeRoot);
        }

        /// <summary>
        /// Builds the text of a node's children with no separators between them, then wraps it
        /// according to the node itself. Fields become this.GetFieldValue(rowId, "TrueName"),
        /// parameters this.GetParameterValue("TrueName"), and a variable operator &lt;&gt; becomes
        /// !=; any other child is rendered recursively.
        /// </summary>
        private string ToExpressionWithFieldSpecialProcess(PanExpressionTreeNode parentNode)
        {
            StringBuilder exp = new StringBuilder();
            foreach (PanExpressionTreeNode oneNode in parentNode.Nodes)
            {
                PanExpressionVariable variable = oneNode.Variable;
                if (variable != null)
                {
                    switch (variable.VariableType)
                    {
                        case PanExpressionVariableType.Field:
                        case PanExpressionVariableType.Field_Xid:
                            exp.Append("this.GetFieldValue(rowId, \"" + variable.TrueName + "\")");
                            break;
                        case PanExpressionVariableType.Parameter:
                            exp.Append("this.GetParameterValue(\"" + variable.TrueName + "\")");
                            break;
                        case PanExpressionVariableType.Operator:
                            if (variable.Name == "<>")
                            {
                                exp.Append("!=");
                            }
                            else
                            {
                                exp.Append(ToExpressionWithFieldSpecialProcess(oneNode));
                            }
                            break;
                        default:
                            exp.Append(ToExpressionWithFieldSpecialProcess(oneNode));
                            break;
                    }
                    if (variable.VariableType == PanExpressionVariableType.Parameter)
                    {
                        AddUsedParameter(variable.Name);
                    }
                    AddUsedVariable(variable);
                }
                else
                {
                    exp.Append(ToExpressionWithFieldSpecialProcess(oneNode));
                }
            }
            // A function node becomes a call on a new instance of the class named by the Function
            // that ValidateFunction stored on the node, constructed with cardWindowId and rowId
            // and given the children's text as arguments.
            if (parentNode.Variable != null && parentNode.Variable.VariableType == PanExpressionVariableType.Function)
            {
                string ClassName = parentNode.Function.ClassName;
                return "(new " + ClassName + "(cardWindowId, rowId))." + parentNode.Variable.Name + "(" + exp.ToString() + ")";
            }
            // Bracket groups, including those made by AndOrAnalysis, keep their parentheses, so 1
            // = 1 and 2 = 2 comes out as (1==1)&&(2==2).
            if (parentNode.Text == "()")
            {
                return "(" + exp.ToString() + ")";
            }
            if (parentNode.Nodes.Count > 0)
            {
                return exp.ToString();
            }
            // Leaf text is matched in lower case, so AND, And and and all become &&; any other
            // leaf, such as a number or a quoted literal, is copied unchanged.
            switch (parentNode.Text.ToLower())
            {
                case "=":
                    return "==";
                case "<>":
                    return "!=";
                case "and":
                    return "&&";
                case "or":
                    return "||";
                default:
                    return parentNode.Text;
            }

        }

        #region 将Node转化为字符串
        /// <summary>
        /// Renders the children whose Index lies between Begin and End inclusive, each preceded by
        /// a space, so an End beyond the last child, as the IIF code passes, is harmless. Each
        /// child tries the special-function translation first, then a variable's run string
        /// (followed by its own children in parentheses when it is also a function), then a bracket
        /// group in parentheses, and finally the word itself.
        /// </summary>
        private void ToExpression(PanExpressionTreeNode ParentNode, StringBuilder ExpressionString, int Begin, int End)
        {
            ICollection cln = ParentNode.Nodes;
            if (cln != null)
            {
                foreach (PanExpressionTreeNode oneNode in cln)
                {
                    if (oneNode.Index >= Begin && oneNode.Index <= End)
                    {
                        ExpressionString.Append(" ");
                        if (ConvertSpecialFunction(oneNode, ExpressionString) == false)
                        {
                            PanExpressionVariable variable = ExpressionVariables[oneNode.Text];
                            if (variable != null)
                            {
                                if (variable.VariableType == PanExpressionVariableType.Parameter)
                                {
                                    AddUsedParameter(variable.Name);
                                }
                                AddUsedVariable(variable);

                                ExpressionString.Append(variable.ConvertToRunString(IsFilter));

                                PanExpressionFunction func = FunctionCollection.GetFunction(oneNode.Text);
                                if (func != null)
                                {
                                    ExpressionString.Append("(");
                                    ToExpression(oneNode, ExpressionString);
                                    ExpressionString.Append(")");
                                }
                            }
                            else
                            {
                                if (oneNode.Text == "()")
                                {//避免()里面出现空的情况
                                    ExpressionString.Append("(");
                                    ToExpression(oneNode, ExpressionString);
                                    ExpressionString.Append(")");
                                }
                                else
                                {
                                    string Operator = oneNode.Text;
                                    switch (Operator)
                                    {
                                        // On Oracle a + whose left neighbour is a string becomes
                                        // ||, Oracle's concatenation operator; every other
                                        // database type, and + after a non-string, keeps +.
                                        case "+":
                                            switch (SimpleExpressionStaticFunction.DBType)
                                            {
                                                case PanDataBaseType.Oracle:
                                                    PanExpressionTreeNode LastNode = (PanExpressionTreeNode)
                                                        oneNode.PrevNode;
                                                    if (LastNode.ExpressionValueType == PanExpressionValueType.StringExpression)
                                                    {
                                                        ExpressionString.Append("||");
                                                    }
                                                    else
                                                    {
                                                        ExpressionString.Append(Operator);
                                                    }
                                                    break;
                                                default:
                                                    ExpressionString.Append(Operator);
                                                    break;
                                            }
                                            break;
                                        default:
                                            ExpressionString.Append(Operator);
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same range and spacing rules as the ToExpression overload, but without special-function
        /// translation and without the Oracle concatenation change.
        /// </summary>
        private void ToPanSqlExpression(PanExpressionTreeNode ParentNode, StringBuilder ExpressionString, int Begin, int End)
        {
            ICollection cln = ParentNode.Nodes;
            if (cln != null)
            {
                foreach (PanExpressionTreeNode oneNode in cln)
                {
                    if (oneNode.Index >= Begin && oneNode.Index <= End)
                    {
                        ExpressionString.Append(" ");
                        PanExpressionVariable variable = ExpressionVariables[oneNode.Text];
                        if (variable != null)
                        {
                            if (variable.VariableType == PanExpressionVariableType.Parameter)
                            {
                                AddUsedParameter(variable.Name);
                            }

                            AddUsedVariable(variable);

                            switch (variable.VariableType)
                            {
                                case PanExpressionVariableType.Field:
                                case PanExpressionVariableType.Field_Xid:
                                    ExpressionString.Append(variable.TrueName);
                                    break;
                                default:
                                    ExpressionString.Append(variable.Name);
                                    break;
                            }

                            PanExpressionFunction func = FunctionCollection.GetFunction(oneNode.Text);
                            if (func != null)
                            {
                                ExpressionString.Append("(");
                                ToPanSqlExpression(oneNode, ExpressionString);
                                ExpressionString.Append(")");
                            }
                        }
                        else
                        {
                            if (oneNode.Text == "()")//避免()里面出现空的情况
                            {
                                ExpressionString.Append("(");
                                ToPanSqlExpression(oneNode, ExpressionString);
                                ExpressionString.Append(")");
                            }
                            else
                            {

                                string Operator = oneNode.Text;
                                ExpressionString.Append(Operator);
                            }
                        }
                    }
                }
            }
        }


        #endregion
        public string ToExpression(string DataSetName)
        {
            StringBuilder ExpressionString = new StringBuilder();
            ToExpression(ExpressionTreeRoot, ExpressionString);
            return ExpressionString.ToString();
        }
        /// <summary>
        /// Writes a database-specific form of a built-in function and returns true, or returns
        /// false so the caller renders the word normally. Only SQL Server and Oracle are handled,
        /// and only the function names in these switches; any other function or database type falls
        /// through to false.
        /// </summary>
        private bool ConvertSpecialFunction(PanExpressionTreeNode ParentNode, StringBuilder ExpressionString)
        {
            string FunctionString = ParentNode.Text;
            if (IsBracketFunction(FunctionString) == false)
            {
                return false;
            }
            switch (SimpleExpressionStaticFunction.DBType)
            {
                case PanDataBaseType.SQLServer:
                    switch (FunctionString.ToUpper())
                    {
                        case "TRIM":
                            // Both ends are trimmed by nesting RTrim inside LTrim around the
                            // rendered argument.
                            ExpressionString.Append("LTrim(RTrim(");
                            ToExpression(ParentNode, ExpressionString);
                            ExpressionString.Append("))");
                            return true;
                        case "TO_NUMBER":
                            ExpressionString.Append("convert(decimal(22),");
                            ToExpression(ParentNode, ExpressionString);
                            ExpressionString.Append(")");
                            return true;
                        case "SYSDATE":
                            // SYSDATE keeps only the date: GetDate() is converted to a
                            // 10-character style-121 string (yyyy-mm-dd) and back to datetime,
                            // which drops the time of day, while SYSTIME keeps the full GetDate().
                            ExpressionString.Append("Convert(datetime, Convert(varchar(10),GetDate(),121),121)");
                            return true;
                        case "SYSTIME":
                            ExpressionString.Append("GetDate()");
                            return true;
                        // ISNULL becomes a test, so ISNULL(x) renders as ( x Is Null) and yields a
                        // boolean rather than a replacement value.
                        case "ISNULL":
                            ExpressionString.Append("(");
                            ToExpression(ParentNode, ExpressionString);
                            ExpressionString.Append(" Is Null)");
                            return true;
                        // IIF counts the comma children: two commas give the searched form case
                        // when cond then a else b end, and any other count gives the simple form
                        // case x when v then a else b end, which expects three commas. Each part
                        // is rendered from the child range between consecutive commas found with
                        // GetCommaIndex.
                        case "IIF":
                            int CommaNumber = 0;
                            foreach (TreeNode oneNode in ParentNode.Nodes)
                            {
                                if (oneNode.Text == ",")
                                {
                                    CommaNumber++;
                                }
                            }
                            if (CommaNumber == 2)
                            {
                                int Index = GetCommaIndex(ParentNode, 1);
                                int Index1 = GetCommaIndex(ParentNode, 2);
                                int Index2 = ParentNode.Nodes.Count;

                                ExpressionString.Append("case when ");
                                ToExpression(ParentNode, ExpressionString, 0, Index - 1);
                                ExpressionString.Append(" then ");
                                ToExpression(ParentNode, ExpressionString, Index + 1, Index1 - 1);
                                ExpressionString.Append(" else ");
                                ToExpression(ParentNode, ExpressionString, Index1 + 1, Index2);
                                ExpressionString.Append(" end");
                            }
                            else
                            {
                                int Index = GetCommaIndex(ParentNode, 1);
                                int Index1 = GetCommaIndex(ParentNode, 2);
                                int Index2 = GetCommaIndex(ParentNode, 3);
                                int Index3 = ParentNode.Nodes.Count;

                                ExpressionString.Append("case ");
                                ToExpression(ParentNode, ExpressionString, 0, Index - 1);
                                ExpressionString.Append(" when ");
                                ToExpression(ParentNode, ExpressionString, Index + 1, Index1 - 1);
                                ExpressionString.Append(" then ");
                                ToExpression(ParentNode, ExpressionString, Index1 + 1, Index2 - 1);
                                ExpressionString.Append(" else ");
                                ToExpression(ParentNode, ExpressionString, Index2 + 1, Index3);
                                ExpressionString.Append(" end");
                            }
                            return true;
                        case "TO_DATE":
                            // TO_DATE keeps the first 10 characters of its argument and converts
                            // them with style 121, so any time part after the date is dropped.
                            ExpressionString.Append("convert(datetime,substring(");
                            ToExpression(ParentNode, ExpressionString);
                            ExpressionString.Append(",1,10),121)");
                            return true;
                        case "TO_TIME":
                            ExpressionString.Append("convert(datetime,");
                            ToExpression(ParentNode, ExpressionString);
                            ExpressionString.Append(",121)");
                            return true;
                        // TO_CHAR picks its format from the type of the first child: a date gives
                        // a 10-character style-121 string unless more children follow, in which
                        // case the caller's extra argument after the comma closes the convert; a
                        // time gives 19 characters, date and time to the second; a number uses a
                        // plain varchar conversion.
                        case "TO_CHAR":
                            PanExpressionTreeNode node = (PanExpressionTreeNode)ParentNode.Nodes[0];
                            if (node.ExpressionValueType == PanExpressionValueType.DateExpression)
                            {
                                ExpressionString.Append("convert(varchar(10),");
                                ToExpression(ParentNode, ExpressionString);
                                if (ParentNode.Nodes.Count > 1)
                                {
                                    ExpressionString.Append(")");
                                }
                                else
                                    ExpressionString.Append(",121)");
                                return true;
                            }
                            if (node.ExpressionValueType == PanExpressionValueType.TimeExpression)
                            {
                                ExpressionString.Append("convert(varchar(19),");
                                ToExpression(ParentNode, ExpressionString);
                                ExpressionString.Append(",121)");
                                return true;
                            }
                            if (node.ExpressionValueType == PanExpressionValueType.NumberExpression)
                            {
                                ExpressionString.Append("convert(varchar,");
                                ToExpression(ParentNode, ExpressionString);
                                ExpressionString.Append(")");
                                return true;
                            }
                            return true;
                    }
                    break;
                case PanDataBaseType.Oracle:
                    // Oracle keeps TRIM and TO_NUMBER as they are, maps both SYSDATE and SYSTIME
                    // to SYSDATE, and adds explicit format masks for TO_DATE, TO_TIME and TO_CHAR
                    // of dates and times.
                    switch (FunctionString.ToUpper())
                    {
                        case "TRIM":
                            ExpressionString.Append("TRIM(");
                            ToExpression(ParentNode, ExpressionString);
                            ExpressionString.Append(")");
                            return true;
                        case "TO_NUMBER":
                            ExpressionString.Append("TO_NUMBER(");
                            ToExpression(ParentNode, ExpressionString);
                            ExpressionString.Append(")");
                            return true;
                        case "SYSDATE":
                            ExpressionString.Append("SYSDATE");
                            return true;
                        case "SYSTIME":
                            ExpressionString.Append("SYSDATE");
                            return true;
                        case "ISNULL":
                            ExpressionString.Append("(");
                            ToExpression(ParentNode, ExpressionString);
                            ExpressionString.Append(" Is Null)");
                            return true;
                        case "IIF":
                            int CommaNumber = 0;
                            foreach (TreeNode oneNode in ParentNode.Nodes)
                            {
                                if (oneNode.Text == ",")
                                {
                                    CommaNumber++;
                                }
                            }
                            if (CommaNumber == 2)
                            {
                                int Index = GetCommaIndex(ParentNode, 1);
                                int Index1 = GetCommaIndex(ParentNode, 2);
                                int Index2 = ParentNode.Nodes.Count;

                                ExpressionString.Append("case when ");
                                ToExpression(ParentNode, ExpressionString, 0, Index - 1);
                                ExpressionString.Append(" then ");
                                ToExpression(ParentNode, ExpressionString, Index + 1, Index1 - 1);
                                ExpressionString.Append(" else ");
                                ToExpression(ParentNode, ExpressionString, Index1 + 1, Index2);
                                ExpressionString.Append(" end");
                            }
                            else
                            {
                                int Index = GetCommaIndex(ParentNode, 1);
                                int Index1 = GetCommaIndex(ParentNode, 2);
                                int Index2 = GetCommaIndex(ParentNode, 3);
                                int Index3 = ParentNode.Nodes.Count;

                                ExpressionString.Append("case ");
                                ToExpression(ParentNode, ExpressionString, 0, Index - 1);
                                ExpressionString.Append(" when ");
                                ToExpression(ParentNode, ExpressionString, Index + 1, Index1 - 1);
                                ExpressionString.Append(" then ");
                                ToExpression(ParentNode, ExpressionString, Index1 + 1, Index2 - 1);
                                ExpressionString.Append(" else ");
                                ToExpression(ParentNode, ExpressionString, Index2 + 1, Index3);
                                ExpressionString.Append(" end");
                            }
                            return true;

                        case "TO_DATE":
                            ExpressionString.Append("TO_Date(");
                            ToExpression(ParentNode, ExpressionString);
                            ExpressionString.Append(", 'yyyy-MM-dd')");
                            return true;
                        case "TO_TIME":
                            ExpressionString.Append("TO_Date(");
                            ToExpression(ParentNode, ExpressionString);
                            ExpressionString.Append(", 'yyyy-MM-dd hh24:mi:ss')");
                            return true;
                        case "TO_CHAR":

                            PanExpressionTreeNode node = (PanExpressionTreeNode)ParentNode.Nodes[0];
                            if (node.ExpressionValueType == PanExpressionValueType.DateExpression)
                            {
                                ExpressionString.Append("TO_CHAR(");
                                ToExpression(ParentNode, ExpressionString);
                                ExpressionString.Append(", 'yyyy-MM-dd')");
                                return true;
                            }
                            if (node.ExpressionValueType == PanExpressionValueType.TimeExpression)
                            {
                                ExpressionString.Append("TO_CHAR(");
                                ToExpression(ParentNode, ExpressionString);
                                ExpressionString.Append(", 'yyyy-MM-dd hh24:mi:ss')");
                                return true;
                            }
                            if (node.ExpressionValueType == PanExpressionValueType.NumberExpression)
                            {
                                ExpressionString.Append("TO_CHAR(");
                                ToExpression(ParentNode, ExpressionString);
                                ExpressionString.Append(")");
                                return true;
                            }
                            return true;
                    }
                    break;
            }

            return false;
        }
        #region --表达式分析部分--
        #region 分析运算符
        private static StringCollection _ExpressionOperators;
        /// <summary>
        /// Names of the operators flagged IsOperator, the only strings the tokenizer splits on;
        /// other operators are recognized only as whole space-separated words through
        /// ExpressionValueType.
        /// </summary>
        private static StringCollection ExpressionOperators
        {
            get
            {
                lock (LockLoader)
                {
                    if (_ExpressionOperators == null)
                    {
                        _ExpressionOperators = new StringCollection();
                        foreach (PanExpressionOperator oneOperator in OperatorCollection.Operators)
                        {
                            if (oneOperator.IsOperator)
                            {
                                _ExpressionOperators.Add(oneOperator.Name);
                            }
                        }
                    }
                    return _ExpressionOperators;
                }
            }
        }
        /// <summary>
        /// Matches case-sensitively against that list. An operator flagged MustBlankSplit is split
        /// out only when blanks or the text edges surround it, so if a two-letter word operator
        /// such as or carries that flag, color stays one word while a or b splits. The tokenizer
        /// only passes one or two characters, so longer operator names never reach this method.
        /// </summary>
        private bool IsOperator(string operatorString, bool hasBlankSplit)
        {
            if (ExpressionOperators.Contains(operatorString))
            {
                PanExpressionOperator panExpOperator = OperatorCollection.GetOperator(operatorString);
                return panExpOperator.MustBlankSplit == false || hasBlankSplit == true;
            }
            return false;
        }
        #endregion
        #endregion


    }
}
