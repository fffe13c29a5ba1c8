/*
 * Evaluates an already validated expression tree against field and parameter values. The public
 * Run methods turn the caller's collections into schema objects and lookup tables, pass the schema
 * to ValidateExpression to get the tree, and then call Run. Run walks the tree through
 * ExpressionRunPart wrappers: boolean nodes are split at OR and then AND, and other nodes are
 * folded by operator precedence. Function nodes are called by reflection on an object named by the
 * function's class name. The tree root, the two lookup tables and the accumulated message are
 * per-instance state, so each run overwrites what the previous run left.
 */
using System;
using System.Collections.Generic;
using System.Text;
using AlveLix;
using System.Collections;

namespace PanSchemaSimpleExpression
{
    /// <summary>
    /// 运行表达式，编译表达式和运行表达式是分开做，可以同一个表达式实例进行编译和处理，处理前需加载实例的表达式树
    /// 以及参数值和字段值
    /// </summary>
    public class RunExpression
    {
        //
        // 可以使用 ValidateExpression 类的 Validate 方法，进行编译
        // 或者调用下面的方法
        // RunClientExpression
        // RunServerExpression
        // 等方法，处理一些表达式
        //
        private CommonOperation _CommonProcess = new CommonOperation();
        /// <summary>
        /// Root of the tree that Run evaluates; the public methods set it from the validator just
        /// before calling Run.
        /// </summary>
        private PanExpressionTreeNode _ExpressionTreeRoot = null;
        /// <summary>
        /// Collects text from function objects during a single Run; Run clears it first, and
        /// GetMessageFromFunctionObject appends to it after every function call.
        /// </summary>
        private string _Message = "";     // 这里主要用于表达式实例传递消息
        /// <summary>
        /// Keys are built as "TableName.FieldName" by the public methods, and GetFieldValue reads
        /// them by the variable's TrueName. The parameter table below is keyed by ParameterName and
        /// read by ShortName.
        /// </summary>
        private Hashtable _AliasToValues = null;          // alias - value
        private Hashtable _ParamToValues = null;          // paramname - value

        /// <summary>
        /// Stores a tree root directly, so Run can evaluate it without going through
        /// ValidateExpression.
        /// </summary>
        private RunExpression(PanExpressionTreeNode expressionTreeRoot)
        {
            _ExpressionTreeRoot = expressionTreeRoot;
        }

        private CommonOperation CommonProcess
        {
            get 
            {
                return _CommonProcess;
            }
        }

        private PanExpressionTreeNode ExpressionTreeRoot
        {
            get 
            {
                return _ExpressionTreeRoot;
            }
        }

        private string Message
        {
            get { return _Message; }
        }

        /// <summary>
        /// The message and both lookup tables must be replaced before evaluation, because field,
        /// parameter and function lookups deep in the recursion read them from the instance rather
        /// than from arguments.
        /// </summary>
        private object Run(Hashtable aliasToValues, Hashtable paramToValues)
        {
            _Message = "";
            _AliasToValues = aliasToValues;
            _ParamToValues = paramToValues;
            return GetReturnValue(new ExpressionRunPart(ExpressionTreeRoot));
        }

        public RunExpression()
        {
            
        }

        /// <summary>
        /// 运行一个客户端服务器端通用表达式（全部参数）
        /// </summary>
        /// <param name="expression">被运行的表达式</param>
        /// <param name="parameters">运行时参数，使用新的参数赋值方式</param>
        /// <param name="fieldToValues">运行时字段和表的对应值（注意有表名），使用新方式提供给表达式计算使用</param>
        /// <param name="runType">执行时类型</param>
        /// <param name="resultValue">返回的值，如果出错，返回 null</param>
        /// <param name="resultType">返回的结果类型</param>
        /// <param name="message">运行时消息（比如打印输出/ 抛出异常的消息）</param>
        /// <returns>是否正常，True 正常运行</returns>
        public bool RunClientServerExpression(string expression, ExpressionRunParameterCollection parameters, 
            FieldToValueCollection fieldToValues, 
            PanExpressionRunType runType,
            ref object resultValue, ref PanExpressionValueType resultType, ref string message)
        {
            //
            // 构建表达式所有的处理参数
            //
            PanExpressionDataSet AllFields = new PanExpressionDataSet();
            Hashtable AllFieldToValue = null;
            PanExpressionParameterCollection AllParameters = null;
            Hashtable ParamToValue = null;

            // Describes the single table to the validator: one data set named after the table,
            // with one field entry for each supplied value. With a null collection the validator
            // gets an empty data set.
            if (fieldToValues != null)
            {
                AllFields.Name = fieldToValues.TableName;
                AllFields.PromptName = fieldToValues.TableName;
                foreach (FieldToValue item in fieldToValues)
                {
                    PanExpressionField newField = new PanExpressionField();
                    newField.Name = item.Name;
                    newField.PromptInfo = item.Name;
                    newField.ValueType = item.ValueType;

                    AllFields.Fields.Add(newField);
                }
            }

            // Value lookup keyed by table name plus field name, for example table "Order" and
            // field "Qty" give the key "Order.Qty". A repeated field name makes Hashtable.Add
            // throw, and because this happens outside the try block the exception leaves the
            // method instead of producing a false return.
            AllFieldToValue = new Hashtable();
            if (fieldToValues != null)
            {
                foreach (FieldToValue item in fieldToValues)
                {
                    AllFieldToValue.Add(fieldToValues.TableName + "." + item.Name, item.Value);
                }
            }

            // Parameter declarations for the validator; the name, prompt text and value type all
            // come from the run parameter.
            AllParameters = new PanExpressionParameterCollection();
            if (parameters != null)
            {
                foreach (ExpressionRunParameter item in parameters)
                {
                    PanExpressionParameter newParam = new PanExpressionParameter();
                    newParam.Name = item.ParameterName;         // .ParameterName
                    newParam.PromptInfo = item.ParameterName;   // .ParameterName
                    newParam.ValueType = item.ValueType;

                    AllParameters.Add(newParam);
                }
            }

            // Parameter values keyed by ParameterName; a duplicate name throws here, before the
            // try block.
            ParamToValue = new Hashtable();
            if (parameters != null)
            {
                foreach (ExpressionRunParameter item in parameters)
                {
                    ParamToValue.Add(item.ParameterName, item.Value);
                }
            }
            //
            // 检查和编译表达式
            //
            ValidateExpression validate = new ValidateExpression();
            // Compilation has to succeed first, since both the tree root and the result type are
            // read from the validator afterwards.
            if (validate.Validate(expression, ValidateExpression.DefaultNeedValueType, AllParameters, AllFields, runType))
            {
                try
                {
                    // The tree must be in place before Run, which evaluates whatever
                    // _ExpressionTreeRoot holds at that moment.
                    _ExpressionTreeRoot = validate.ExpressionTreeRoot;
                    resultValue = Run(AllFieldToValue, ParamToValue);
                    resultType = validate.ThisExpressionType;
                    message = Message;
                    return true;
                }
                catch (Exception e)
                {
                    StringBuilder ErrorMessage = new StringBuilder();
                    // Walks the whole InnerException chain, so a function failure wrapped by
                    // RunFunction reports both the wrapper text and the underlying cause, one per
                    // line.
                    for (Exception ee = e; ee != null; ee = ee.InnerException)
                    {
                        ErrorMessage.AppendLine(ee.Message);
                    }

                    // Message may already hold text appended by function objects before the
                    // failure, because RunFunction collects it in a finally block.
                    if (!StringProecss.IsNullOrBlank(Message))
                    {
                        ErrorMessage.AppendLine(Message);
                    }

                    message = ErrorMessage.ToString();

                    return false;
                }
            }
            else
            {
                // The failure text contains the expression, the validator's errors and any message
                // left on the instance; resultValue and resultType are left as the caller passed
                // them.
                message = "Expression error!\r\n\r\n" + expression + "\r\n\r\n" + validate.GetErrors() + "\r\n" + Message;
                return false;
            }
        }

        /// <summary>
        /// （支持参数和关联多个表，表对表的比较）
        /// 运行一个客户端服务器端通用表达式（全部参数）
        /// </summary>
        /// <param name="expression">被运行的表达式</param>
        /// <param name="parameters">运行时参数，使用新的参数赋值方式</param>
        /// <param name="allFieldToValues">运行时字段和表的对应值（注意有表名），使用新方式提供给表达式计算使用</param>
        /// <param name="runType">执行时类型</param>
        /// <param name="resultValue">返回的值，如果出错，返回 null</param>
        /// <param name="resultType">返回的结果类型</param>
        /// <param name="message">运行时消息（比如打印输出/ 抛出异常的消息）</param>
        /// <returns>是否正常，True 正常运行</returns>
        public bool RunClientServerExpression(string expression, ExpressionRunParameterCollection parameters,
            List<FieldToValueCollection> allFieldToValues,
            PanExpressionRunType runType,
            ref object resultValue, ref PanExpressionValueType resultType, ref string message)
        {
            //
            // 构建表达式所有的处理参数
            //
            List<PanExpressionDataSet> AllFields = new List<PanExpressionDataSet>();
            Hashtable AllFieldToValue = null;
            PanExpressionParameterCollection AllParameters = null;
            Hashtable ParamToValue = null;

            // Builds one data set per supplied table, so the validator can resolve fields from
            // several tables in one expression.
            if (allFieldToValues != null)
            {
                foreach (FieldToValueCollection fieldValues in allFieldToValues)
                {
                    PanExpressionDataSet dataSet = new PanExpressionDataSet();
                    dataSet.Name = fieldValues.TableName;
                    dataSet.PromptName = fieldValues.TableName;
                    foreach (FieldToValue item in fieldValues)
                    {
                        PanExpressionField field = new PanExpressionField();
                        field.Name = item.Name;
                        field.PromptInfo = item.Name;
                        field.ValueType = item.ValueType;
                        dataSet.Fields.Add(field);
                    }
                    AllFields.Add(dataSet);
                }
            }

            // Every table's values go into a single lookup, with the table name prefix keeping
            // equal field names from different tables apart. The same table and field pair
            // appearing twice makes Hashtable.Add throw before the try block.
            AllFieldToValue = new Hashtable();
            if (allFieldToValues != null)
            {
                foreach (FieldToValueCollection fieldValues in allFieldToValues)
                {
                    foreach (FieldToValue item in fieldValues)
                    {
                        AllFieldToValue.Add(fieldValues.TableName + "." + item.Name, item.Value);
                    }
                }
            }

            AllParameters = new PanExpressionParameterCollection();
            if (parameters != null)
            {
                foreach (ExpressionRunParameter item in parameters)
                {
                    PanExpressionParameter newParam = new PanExpressionParameter();
                    newParam.Name = item.ParameterName;         // .ParameterName
                    newParam.PromptInfo = item.ParameterName;   // .ParameterName
                    newParam.ValueType = item.ValueType;

                    AllParameters.Add(newParam);
                }
            }

            ParamToValue = new Hashtable();
            if (parameters != null)
            {
                foreach (ExpressionRunParameter item in parameters)
                {
                    ParamToValue.Add(item.ParameterName, item.Value);
                }
            }
            //
            // 检查和编译表达式
            //
            ValidateExpression validate = new ValidateExpression();
            // The steps from here on match the single-table overload, except that the validator
            // receives the list of data sets.
            if (validate.Validate(expression, ValidateExpression.DefaultNeedValueType, AllParameters, AllFields, runType))
            {
                try
                {
                    _ExpressionTreeRoot = validate.ExpressionTreeRoot;
                    resultValue = Run(AllFieldToValue, ParamToValue);
                    resultType = validate.ThisExpressionType;
                    message = Message;
                    return true;
                }
                catch (Exception e)
                {
                    StringBuilder ErrorMessage = new StringBuilder();
                    for (Exception ee = e; ee != null; ee = ee.InnerException)
                    {
                        ErrorMessage.AppendLine(ee.Message);
                    }

                    if (!StringProecss.IsNullOrBlank(Message))
                    {
                        ErrorMessage.AppendLine(Message);
                    }

                    message = ErrorMessage.ToString();

                    return false;
                }
            }
            else
            {
                message = "Expression error!\r\n\r\n" + expression + "\r\n\r\n" + validate.GetErrors() + "\r\n" + Message;
                return false;
            }
        }

        /// <summary>
        /// 运行一个客户端表达式（包含了参数）
        /// </summary>
        /// <param name="expression">被运行的表达式</param>
        /// <param name="parameters">运行时参数，使用新的参数赋值方式</param>
        /// <param name="fieldToValues">运行时字段和表的对应值（注意有表名），使用新方式提供给表达式计算使用</param>
        /// <param name="resultValue">返回的值，如果出错，返回 null</param>
        /// <param name="resultType">返回的结果类型</param>
        /// <param name="message">运行时消息（比如打印输出/ 抛出异常的消息）</param>
        /// <returns>是否正常，True 正常运行</returns>
        public bool RunClientExpression(string expression, ExpressionRunParameterCollection parameters,
            FieldToValueCollection fieldToValues,
            ref object resultValue, ref PanExpressionValueType resultType, ref string message)
        {
            // Delegates to the single-table overload with the Client run type; only the validator
            // sees the run type.
            return RunClientServerExpression(expression, parameters, fieldToValues,
                PanExpressionRunType.Client,
                ref resultValue, ref resultType, ref message);
        }

        /// <summary>
        /// 运行一个服务器端表达式（包含了参数）
        /// </summary>
        /// <param name="expression">被运行的表达式</param>
        /// <param name="parameters">运行时参数，使用新的参数赋值方式</param>
        /// <param name="fieldToValues">运行时字段和表的对应值（注意有表名），使用新方式提供给表达式计算使用</param>
        /// <param name="resultValue">返回的值，如果出错，返回 null</param>
        /// <param name="resultType">返回的结果类型</param>
        /// <param name="message">运行时消息（比如打印输出/ 抛出异常的消息）</param>
        /// <returns>是否正常，True 正常运行</returns>
        public bool RunServerExpression(string expression, ExpressionRunParameterCollection parameters,
            FieldToValueCollection fieldToValues,
            ref object resultValue, ref PanExpressionValueType resultType, ref string message)
        {
            // The same path as RunClientExpression, with the Server run type.
            return RunClientServerExpression(expression, parameters, fieldToValues, 
               PanExpressionRunType.Server,
                ref resultValue, ref resultType, ref message);
        }

        /// <summary>
        /// DBNull in the table becomes null, so operators see one kind of missing value. A key that
        /// is not in the table also gives null, because Hashtable's indexer returns null for a
        /// missing key.
        /// </summary>
        private object GetFieldValue(string fieldAlias)
        {
            // 数据行中的空值(DBNull)按 null 参与运算
            return AliasToValues[fieldAlias] is DBNull ? null : AliasToValues[fieldAlias];
        }

        /// <summary>
        /// Looked up by the variable's ShortName; an unknown name yields null rather than an error.
        /// </summary>
        private object GetParameterValue(string paramName)
        {
            return ParamToValues[paramName];
        }

        private Hashtable AliasToValues
        {
            get { return _AliasToValues; }
        }

        private Hashtable ParamToValues
        {
            get { return _ParamToValues; }
        }

        /// <summary>
        /// Lowest boolean level. The parts are split at OR tokens, each group is evaluated as an
        /// AND chain, and true is returned as soon as one group yields true. For example, "A OR B
        /// AND C" gives the groups [A] and [B AND C], and B AND C is not evaluated when A is true.
        /// </summary>
        private object GetOrReturnValue(List<ExpressionRunPart> runPartList)
        {
            List<ExpressionRunPart> tempList = new List<ExpressionRunPart>();
            List<List<ExpressionRunPart>> orList = new List<List<ExpressionRunPart>>();
            foreach (ExpressionRunPart item in runPartList)
            {
                // OR is matched without regard to case, and only on nodes typed AndOrExpression,
                // so an identifier spelled "or" is not treated as a separator.
                if (item.Node.ExpressionValueType == PanExpressionValueType.AndOrExpression && item.Node.Text.ToUpper() == "OR")
                {
                    orList.Add(tempList);
                    tempList = new List<ExpressionRunPart>();
                }
                else
                {
                    tempList.Add(item);
                }
            }
            // The last group has no OR after it, so it is added here; an empty trailing group is
            // dropped.
            if (tempList.Count > 0)
            {
                orList.Add(tempList);
            }

            // Only a boxed true counts, so a null or non-boolean group result is treated like
            // false.
            foreach (List<ExpressionRunPart> item in orList)
            {
                if (true.Equals(GetAndReturnValue(item)))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Splits the parts at AND tokens, evaluates each piece with the precedence folder, and
        /// stops at the first piece that yields false.
        /// </summary>
        private object GetAndReturnValue(List<ExpressionRunPart> runPartList)
        {
            List<ExpressionRunPart> tempList = new List<ExpressionRunPart>();
            List<List<ExpressionRunPart>> orList = new List<List<ExpressionRunPart>>();
            foreach (ExpressionRunPart item in runPartList)
            {
                if (item.Node.ExpressionValueType == PanExpressionValueType.AndOrExpression && item.Node.Text.ToUpper() == "AND")
                {
                    orList.Add(tempList);
                    tempList = new List<ExpressionRunPart>();
                }
                else
                {
                    tempList.Add(item);
                }
            }
            // Adds the piece after the last AND; if no piece is left at all, the loop below finds
            // nothing and the method returns true.
            if (tempList.Count > 0)
            {
                orList.Add(tempList);
            }

            // Only a boxed false stops the chain, so a null comparison result lets the whole AND
            // group pass as true.
            foreach (List<ExpressionRunPart> item in orList)
            {
                if (false.Equals(GetReturnValue(item)))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Folds a flat sequence of operands and operators by precedence, in four left-to-right
        /// passes: ^, then * / \ MOD, then + -, then the comparisons. Each applied operator
        /// replaces three parts with one result part. When the passes finish, the single remaining
        /// part holds the value. A null or empty list gives null.
        /// </summary>
        private object GetReturnValue(List<ExpressionRunPart> runPartList)
        {
            if (runPartList != null && runPartList.Count > 0)
            {
                // Every part is evaluated first, including sub-expressions and function calls, so
                // the operator passes only combine values that are already computed.
                foreach (ExpressionRunPart item in runPartList)
                {
                    item.SetValue(GetReturnValue(item));
                }

                int I;

                // ^

                for (I = 0; I < runPartList.Count; )
                {
                    ExpressionRunPart part = runPartList[I];
                    if (!part.IsValue && part.Node.Text == "^")
                    {
                        // RemoveProcessedNode returns the same index, which now points at the
                        // operator after the new result. Because the passes run left to right, 2 ^
                        // 3 ^ 2 becomes (2 ^ 3) ^ 2 = 64.
                        I = RemoveProcessedNode(runPartList, I, CommonProcess.Power(GetDecimal(runPartList[I - 1].ReturnValue), GetDecimal(runPartList[I + 1].ReturnValue)), PanExpressionValueType.NumberExpression);
                    }
                    else
                    {
                        I++;
                    }
                }

                // * / \ MOD

                for (I = 0; I < runPartList.Count; )
                {
                    // Operand parts are skipped, and operators that belong to a later pass fall
                    // through the switch unchanged. For example, [2, *, 3, +, 4] becomes [6, +, 4]
                    // here, and the + pass then gives 10.
                    ExpressionRunPart part = runPartList[I];
                    if (!part.IsValue)
                    {
                        object resultValue = null;
                        bool haveValue = false;
                        PanExpressionValueType valueType = PanExpressionValueType.ErrorExpression;

                        // Upper-casing lets MOD match in any case; the symbol operators are
                        // unaffected.
                        string partValue = part.Node.Text.ToUpper();
                        switch (partValue)
                        {
                            case "*":
                                resultValue = CommonProcess.Multiply(GetDecimal(runPartList[I - 1].ReturnValue), GetDecimal(runPartList[I + 1].ReturnValue));
                                haveValue = true;
                                valueType = PanExpressionValueType.NumberExpression;
                                break;
                            case "/":
                                resultValue = CommonProcess.Divide(GetDecimal(runPartList[I - 1].ReturnValue), GetDecimal(runPartList[I + 1].ReturnValue));
                                haveValue = true;
                                valueType = PanExpressionValueType.NumberExpression;
                                break;
                            case "\\":
                                resultValue = CommonProcess.DivideReturnInt(GetDecimal(runPartList[I - 1].ReturnValue), GetDecimal(runPartList[I + 1].ReturnValue));
                                haveValue = true;
                                valueType = PanExpressionValueType.NumberExpression;
                                break;
                            case "MOD":
                                resultValue = CommonProcess.DivideReturnRem(GetDecimal(runPartList[I - 1].ReturnValue), GetDecimal(runPartList[I + 1].ReturnValue));
                                haveValue = true;
                                valueType = PanExpressionValueType.NumberExpression;
                                break;
                        }

                        if (haveValue)
                        {
                            I = RemoveProcessedNode(runPartList, I, resultValue, valueType);
                        }
                        else
                        {
                            I++;
                        }
                    }
                    else
                    {
                        I++;
                    }
                }

                // + -

                for (I = 0; I < runPartList.Count; )
                {
                    ExpressionRunPart part = runPartList[I];
                    if (!part.IsValue)
                    {
                        object resultValue = null;
                        bool haveValue = false;
                        PanExpressionValueType valueType = PanExpressionValueType.ErrorExpression;

                        string partValue = part.Node.Text.ToUpper();
                        switch (partValue)
                        {
                            case "+":
                                // The choice between concatenation and numeric addition depends
                                // only on the left operand's type. Result parts carry their type,
                                // so in "a" + "b" + "c" the second + also sees a string on its
                                // left.
                                if (runPartList[I - 1].ValueType == PanExpressionValueType.StringExpression)
                                {
                                    resultValue = CommonProcess.Add((string)runPartList[I - 1].ReturnValue, (string)runPartList[I + 1].ReturnValue);
                                    valueType = PanExpressionValueType.StringExpression;
                                }
                                else
                                {
                                    resultValue = CommonProcess.Add(GetDecimal(runPartList[I - 1].ReturnValue), GetDecimal(runPartList[I + 1].ReturnValue));
                                    valueType = PanExpressionValueType.NumberExpression;
                                }
                                haveValue = true;
                                break;
                            case "-":
                                // A null operand becomes a null decimal through GetDecimal before
                                // it reaches CommonOperation.
                                resultValue = CommonProcess.Minus(GetDecimal(runPartList[I - 1].ReturnValue), GetDecimal(runPartList[I + 1].ReturnValue));
                                haveValue = true;
                                valueType = PanExpressionValueType.NumberExpression;
                                break;
                        }

                        if (haveValue)
                        {
                            I = RemoveProcessedNode(runPartList, I, resultValue, valueType);
                        }
                        else
                        {
                            I++;
                        }
                    }
                    else
                    {
                        I++;
                    }
                }

                // > >= < <= = <> LIKE

                for (I = 0; I < runPartList.Count; )
                {
                    ExpressionRunPart part = runPartList[I];
                    if (!part.IsValue)
                    {
                        object resultValue = null;
                        bool haveValue = false;
                        PanExpressionValueType valueType = PanExpressionValueType.ErrorExpression;

                        string partValue = part.Node.Text.ToUpper();
                        switch (partValue)
                        {
                            case ">":
                                // The method of comparison is chosen by the left operand's type.
                                // Other types, such as boolean or null, match no case, so the
                                // result stays null while it is still marked as a boolean.
                                switch (runPartList[I - 1].ValueType)
                                {
                                    case PanExpressionValueType.DateExpression:
                                    case PanExpressionValueType.TimeExpression:
                                        resultValue = CommonProcess.MoreThan(GetDateTime(runPartList[I - 1].ReturnValue), GetDateTime(runPartList[I + 1].ReturnValue), false);
                                        break;
                                    case PanExpressionValueType.NumberExpression:
                                        resultValue = CommonProcess.MoreThan(GetDecimal(runPartList[I - 1].ReturnValue), GetDecimal(runPartList[I + 1].ReturnValue), false);
                                        break;
                                    case PanExpressionValueType.StringExpression:
                                        // Strings are ordered by ordinal difference compared with
                                        // zero. For example, "b" > "a" gives 1 > 0, and a null
                                        // side gives a null difference.
                                        resultValue = CommonProcess.MoreThan(CompareString(runPartList[I - 1].ReturnValue, runPartList[I + 1].ReturnValue), 0, false);
                                        break;
                                }
                                haveValue = true;
                                valueType = PanExpressionValueType.BoolExpression;
                                break;
                            case ">=":
                                switch (runPartList[I - 1].ValueType)
                                {
                                    case PanExpressionValueType.DateExpression:
                                    case PanExpressionValueType.TimeExpression:
                                        resultValue = CommonProcess.MoreThan(GetDateTime(runPartList[I - 1].ReturnValue), GetDateTime(runPartList[I + 1].ReturnValue), true);
                                        break;
                                    case PanExpressionValueType.NumberExpression:
                                        resultValue = CommonProcess.MoreThan(GetDecimal(runPartList[I - 1].ReturnValue), GetDecimal(runPartList[I + 1].ReturnValue), true);
                                        break;
                                    case PanExpressionValueType.StringExpression:
                                        resultValue = CommonProcess.MoreThan(CompareString(runPartList[I - 1].ReturnValue, runPartList[I + 1].ReturnValue), 0, true);
                                        break;
                                }
                                haveValue = true;
                                valueType = PanExpressionValueType.BoolExpression;
                                break;
                            case "<":
                                switch (runPartList[I - 1].ValueType)
                                {
                                    case PanExpressionValueType.DateExpression:
                                    case PanExpressionValueType.TimeExpression:
                                        resultValue = CommonProcess.LessThan(GetDateTime(runPartList[I - 1].ReturnValue), GetDateTime(runPartList[I + 1].ReturnValue), false);
                                        break;
                                    case PanExpressionValueType.NumberExpression:
                                        resultValue = CommonProcess.LessThan(GetDecimal(runPartList[I - 1].ReturnValue), GetDecimal(runPartList[I + 1].ReturnValue), false);
                                        break;
                                    case PanExpressionValueType.StringExpression:
                                        resultValue = CommonProcess.LessThan(CompareString(runPartList[I - 1].ReturnValue, runPartList[I + 1].ReturnValue), 0, false);
                                        break;
                                }
                                haveValue = true;
                                valueType = PanExpressionValueType.BoolExpression;
                                break;
                            case "<=":
                                switch (runPartList[I - 1].ValueType)
                                {
                                    case PanExpressionValueType.DateExpression:
                                    case PanExpressionValueType.TimeExpression:
                                        resultValue = CommonProcess.LessThan(GetDateTime(runPartList[I - 1].ReturnValue), GetDateTime(runPartList[I + 1].ReturnValue), true);
                                        break;
                                    case PanExpressionValueType.NumberExpression:
                                        resultValue = CommonProcess.LessThan(GetDecimal(runPartList[I - 1].ReturnValue), GetDecimal(runPartList[I + 1].ReturnValue), true);
                                        break;
                                    case PanExpressionValueType.StringExpression:
                                        resultValue = CommonProcess.LessThan(CompareString(runPartList[I - 1].ReturnValue, runPartList[I + 1].ReturnValue), 0, true);
                                        break;
                                }
                                haveValue = true;
                                valueType = PanExpressionValueType.BoolExpression;
                                break;
                            case "=":
                                switch (runPartList[I - 1].ValueType)
                                {
                                    case PanExpressionValueType.DateExpression:
                                    case PanExpressionValueType.TimeExpression:
                                        resultValue = CommonProcess.Equal(GetDateTime(runPartList[I - 1].ReturnValue), GetDateTime(runPartList[I + 1].ReturnValue));
                                        break;
                                    case PanExpressionValueType.NumberExpression:
                                        resultValue = CommonProcess.Equal(GetDecimal(runPartList[I - 1].ReturnValue), GetDecimal(runPartList[I + 1].ReturnValue));
                                        break;
                                    case PanExpressionValueType.StringExpression:
                                        // Equality on strings goes straight to
                                        // CommonOperation.Equal with the raw strings, without the
                                        // ordinal difference used by the ordering operators.
                                        resultValue = CommonProcess.Equal((string)runPartList[I - 1].ReturnValue, (string)runPartList[I + 1].ReturnValue);
                                        break;
                                }
                                haveValue = true;
                                valueType = PanExpressionValueType.BoolExpression;
                                break;
                            case "<>":
                                switch (runPartList[I - 1].ValueType)
                                {
                                    case PanExpressionValueType.DateExpression:
                                    case PanExpressionValueType.TimeExpression:
                                        resultValue = CommonProcess.UnEqual(GetDateTime(runPartList[I - 1].ReturnValue), GetDateTime(runPartList[I + 1].ReturnValue));
                                        break;
                                    case PanExpressionValueType.NumberExpression:
                                        resultValue = CommonProcess.UnEqual(GetDecimal(runPartList[I - 1].ReturnValue), GetDecimal(runPartList[I + 1].ReturnValue));
                                        break;
                                    case PanExpressionValueType.StringExpression:
                                        resultValue = CommonProcess.UnEqual((string)runPartList[I - 1].ReturnValue, (string)runPartList[I + 1].ReturnValue);
                                        break;
                                }
                                haveValue = true;
                                valueType = PanExpressionValueType.BoolExpression;
                                break;
                            case "LIKE":
                                // Both sides are cast to string, so LIKE expects string operands
                                // whatever the left operand's type says.
                                resultValue = CommonProcess.Like((string)runPartList[I - 1].ReturnValue, (string)runPartList[I + 1].ReturnValue);
                                haveValue = true;
                                valueType = PanExpressionValueType.BoolExpression;
                                break;
                        }

                        if (haveValue)
                        {
                            I = RemoveProcessedNode(runPartList, I, resultValue, valueType);
                        }
                        else
                        {
                            I++;
                        }
                    }
                    else
                    {
                        I++;
                    }
                }

                // After all four passes, a well-formed sequence has collapsed to a single part.
                return runPartList[0].ReturnValue;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Replaces the operand-operator-operand triple around index with one value part holding
        /// the result. For example, with [a, +, b, -, c] and index 1, the list becomes [r, -, c]
        /// and the method returns 1, which is where the next operator now sits.
        /// </summary>
        private int RemoveProcessedNode(List<ExpressionRunPart> runPartList, int index,
            object returnValue,
            PanExpressionValueType valueType)
        {
            // 先删除，再加入一个新结点
            runPartList.RemoveAt(index + 1);
            // Removing from the highest index down keeps the lower indices valid while the triple
            // is deleted.
            runPartList.RemoveAt(index);
            runPartList.RemoveAt(index - 1);

            // The parameterless constructor marks the part as a value and leaves Node null. This
            // is why the passes never read Node from it, since they only look at Node.Text on
            // parts that are not values.
            ExpressionRunPart tempPart = new ExpressionRunPart();
            tempPart.SetValue(returnValue);
            tempPart.ValueType = valueType;

            // The result goes where the left operand was, keeping the order of the remaining parts
            // intact.
            runPartList.Insert(index - 1, tempPart);

            return index;
        }

        /// <summary>
        /// Dispatches one part. A node with a function is run as a call. A node with children is
        /// evaluated as a boolean chain or as arithmetic, depending on its own type. A leaf becomes
        /// a literal or a variable value.
        /// </summary>
        private object GetReturnValue(ExpressionRunPart runPart)
        {
            if (runPart.Node.Function == null)        // 表达式
            {
                if (runPart.Node.HasChildren)
                {
                    List<ExpressionRunPart> tempList = new List<ExpressionRunPart>();
                    foreach (PanExpressionTreeNode item in runPart.Node.Nodes)
                    {
                        tempList.Add(new ExpressionRunPart(item));
                    }

                    // Boolean-typed groups go through the OR/AND split; every other group goes
                    // straight to the precedence folder.
                    if (runPart.Node.ExpressionValueType == PanExpressionValueType.BoolExpression)
                    {
                        return GetOrReturnValue(tempList);
                    }
                    else
                    {
                        return GetReturnValue(tempList);
                    }
                }
                else
                {
                    return GetSingleNodeValue(runPart);
                }
            }
            else      // 函数
            {
                // A fresh part is wrapped around the same node, and RunFunction reads only its
                // Node.
                return RunFunction(new ExpressionRunPart(runPart.Node));
            }
        }

        /// <summary>
        /// Turns a leaf into a value, handling variables first and then literals by the part's
        /// type.
        /// </summary>
        private object GetSingleNodeValue(ExpressionRunPart runPart)
        {
            string value = runPart.Node.Text;

            // Blank text gives null before any variable lookup is attempted.
            if (StringProecss.IsNullOrBlank(value))
            {
                return null;
            }

            // For a variable leaf, only field and parameter variables yield values, and any other
            // variable type gives null.
            if (runPart.Node != null && runPart.Node.Variable != null)
            {
                PanExpressionVariable variable = runPart.Node.Variable;
                switch (variable.VariableType)
                {
                    case PanExpressionVariableType.Field:
                        // TrueName must equal a key built as "TableName.FieldName" by the public
                        // methods for the lookup to find a value.
                        return GetFieldValue(variable.TrueName);    // variable.TrueName
                    case PanExpressionVariableType.Parameter:
                        return GetParameterValue(variable.ShortName);    // variable.ShortName
                }

                return null;
            }

            switch (runPart.ValueType)
            {
                case PanExpressionValueType.BoolExpression:
                    // Any spelling of TRUE in any case gives true, and every other text gives
                    // false.
                    return value.ToUpper() == "TRUE";
                case PanExpressionValueType.DateExpression:
                case PanExpressionValueType.TimeExpression:
                    // Date and time literals fall through to the final return, so as leaves they
                    // evaluate to null.
                    break;
                case PanExpressionValueType.NullValueExpression:
                    return null;
                case PanExpressionValueType.NumberExpression:
                    // decimal.Parse throws on text that is not a number, and the exception ends
                    // the run through the caller's catch.
                    return decimal.Parse(value);
                case PanExpressionValueType.StringExpression:
                    // Strips the enclosing quotes and collapses doubled quotes. For example,
                    // 'it''s' becomes it's.
                    return value.Substring(1, value.Length - 2).Replace("''", "'");
            }

            return null;
        }

        /// <summary>
        /// 字符串按序号比较，结果与0比较；有空值时为空
        /// </summary>
        private decimal? CompareString(object valueA, object valueB)
        {
            // Returns the ordinal difference as a decimal, or null when either side is null; a
            // non-string operand fails on the cast.
            return valueA == null || valueB == null ? (decimal?)null : string.CompareOrdinal((string)valueA, (string)valueB);
        }

        /// <summary>
        /// GetDecimal, GetDateTime and GetBoolean share one pattern: null or DBNull gives null, and
        /// anything else goes through Convert, which throws if the value cannot be converted.
        /// </summary>
        private decimal? GetDecimal(object value)
        {
            if (Check.IsNullOrDBNull(value))
            {
                return null;
            }
            else
            {
                return Convert.ToDecimal(value);
            }
        }

        private DateTime? GetDateTime(object value)
        {
            if (Check.IsNullOrDBNull(value))
            {
                return null;
            }
            else
            {
                return Convert.ToDateTime(value);
            }
        }

        private bool? GetBoolean(object value)
        {
            if (Check.IsNullOrDBNull(value))
            {
                return null;
            }
            else
            {
                return Convert.ToBoolean(value);
            }
        }

        /// <summary>
        /// Splits the function node's children into argument groups at comma nodes, evaluates each
        /// group, and then calls the function with the resulting values.
        /// </summary>
        private object RunFunction(ExpressionRunPart runPart)
        {
            List<ExpressionRunPart> tempList = new List<ExpressionRunPart>();
            List<List<ExpressionRunPart>> parameterList = new List<List<ExpressionRunPart>>();
            // For example, the children [x, +, 1, ",", y] give the groups [x, +, 1] and [y]. Two
            // commas in a row produce an empty group, which evaluates to null.
            foreach (PanExpressionTreeNode item in runPart.Node.Nodes)
            {
                if (item.ExpressionValueType == PanExpressionValueType.CommaExpression)
                {
                    parameterList.Add(tempList);
                    tempList = new List<ExpressionRunPart>();
                }
                else
                {
                    tempList.Add(new ExpressionRunPart(item));
                }
            }
            if (tempList.Count > 0)
            {
                parameterList.Add(tempList);
            }

            PanExpressionFunction function = runPart.Node.Function;
            PanExpressionFunctionUseType useType = runPart.Node.UseType;

            List<object> inputParams = new List<object>();
            for (int I = 0; I < parameterList.Count; I++)
            {
                List<ExpressionRunPart> parameterNodes = parameterList[I];
                // An argument declared as boolean is evaluated through the OR/AND split, so "a > 1
                // AND b < 2" can be passed whole. Other arguments use the precedence folder.
                if (useType.Parameters[I].ValueType == PanExpressionValueType.BoolExpression)
                {
                    inputParams.Add(GetOrReturnValue(parameterNodes));
                }
                else
                {
                    inputParams.Add(GetReturnValue(parameterNodes));
                }
            }

            return RunFunction(function, useType, inputParams);
        }

        /// <summary>
        /// Raised once for each function call with the object that will be invoked, before the
        /// method is looked up.
        /// </summary>
        public event DelegateRunExpressionInitializeObject OnRunExpressionInitializeObject;

        /// <summary>
        /// Overriding lets a subclass prepare function objects without subscribing to the event.
        /// </summary>
        protected virtual void InitializeObject(object obj)
        {
            if (OnRunExpressionInitializeObject != null)
            {
                OnRunExpressionInitializeObject(this, obj);
            }
        }

        /// <summary>
        /// 运行函数
        /// </summary>
        private object RunFunction(PanExpressionFunction function, PanExpressionFunctionUseType useType, List<object> inputParams)
        {
            string functionName = function.Name;
            string className = function.ClassName;

            object[] param = inputParams.ToArray();
            
            // The lookup types and the argument conversions below both follow the declared
            // parameters. As a result, the argument array has to hold exactly ParameterNumber
            // values for GetMethod and Invoke to line up.
            Type[] paramTypes = new Type[useType.ParameterNumber];
            System.Reflection.ParameterModifier mod = new System.Reflection.ParameterModifier();

            if (useType.ParameterNumber > 0)
            {
                mod = new System.Reflection.ParameterModifier(useType.ParameterNumber);
            }

            for (int I = 0; I < useType.ParameterNumber; I++)
            {
                PanExpressionFuncionParameter parameter = useType.Parameters[I];
                paramTypes[I] = GetParameterType(parameter);

                // Argument values are converted to nullable decimal, DateTime or bool according to
                // the declared type, so a missing value arrives as null. String arguments are
                // passed through unchanged.
                switch (parameter.ValueType)
                {
                    case PanExpressionValueType.NumberExpression:
                        param[I] = GetDecimal(param[I]);
                        break;
                    case PanExpressionValueType.DateExpression:
                    case PanExpressionValueType.TimeExpression:
                        param[I] = GetDateTime(param[I]);
                        break;
                    case PanExpressionValueType.BoolExpression:
                        param[I] = GetBoolean(param[I]);
                        break;
                }

                // Every parameter is marked as passed by value.
                mod[I] = false;
            }

            Type objType = null;
            object obj = null;
            // The target object is obtained by class name, and its runtime type is used for the
            // method lookup.
            obj = PanEnvironment.GetObjectDef(className);
            objType = obj.GetType();

            // Subscribers see the object before any method on it runs.
            InitializeObject(obj);

            System.Reflection.MethodInfo info = null;
            try
            {
                // The method is found by name and the mapped parameter types; a call with no
                // parameters passes null modifiers.
                info = objType.GetMethod(functionName, paramTypes, useType.ParameterNumber == 0 ? null : new System.Reflection.ParameterModifier[1] { mod });
                if (info == null)
                {
                    throw new Exception("没有找到函数" + functionName);
                }

                // Invoke wraps anything the function throws in a TargetInvocationException, which
                // is why the catch below looks at InnerException.
                return info.Invoke(obj, param);
            }
            catch (Exception e)
            {
                // An inner exception whose HelpLink carries the flag tag is rethrown as it is, so
                // its own message reaches the caller without the generic wrapper.
                if (e.InnerException != null && e.InnerException.HelpLink == SimpleExpressionStaticFunction.RunServerExecutive_Procedure_FlagN_Tag)
                {
                    throw e.InnerException;
                }
                // Every other failure, including a method that was not found, is wrapped with the
                // function name, and the original is kept as the inner exception.
                throw new Exception("调用 " + functionName + " 出错\r\n", e);
            }
            finally
            {
                // The function object's message is collected even when the call fails, so the
                // error text built by the public methods can include it.
                GetMessageFromFunctionObject(obj);

                info = null;
                objType = null;
                obj = null;
            }
        }

        /// <summary>
        /// Appends the object's Message only when it is a PanMessageClass and the text is not
        /// blank. The texts from successive calls are joined without a separator.
        /// </summary>
        private void GetMessageFromFunctionObject(object obj)
        {
            if (obj is PanMessageClass)
            {
                if (!StringProecss.IsNullOrBlank(((PanMessageClass)obj).Message))
                {
                    _Message += ((PanMessageClass)obj).Message;
                }
            }
        }

        /// <summary>
        /// Maps the declared expression type to the common value type used to resolve a CLR type.
        /// Types outside the five listed fall back to string, which changes which overload
        /// GetMethod matches.
        /// </summary>
        private Type GetParameterType(PanExpressionFuncionParameter param) 
        {
            PanCommonValueType valueType = PanCommonValueType.StringExpression;
            switch (param.ValueType) 
            {
                case PanExpressionValueType.BoolExpression:
                    valueType = PanCommonValueType.BoolExpression;
                    break;
                case PanExpressionValueType.DateExpression:
                    valueType = PanCommonValueType.DateExpression;
                    break;
                case PanExpressionValueType.NumberExpression:
                    valueType = PanCommonValueType.NumberExpression;
                    break;
                case PanExpressionValueType.StringExpression:
                    valueType = PanCommonValueType.StringExpression;
                    break;
                case PanExpressionValueType.TimeExpression:
                    valueType = PanCommonValueType.TimeExpression;
                    break;
            }
            
            // Both flags are passed as false to ProcessValueType.GetRuntimeType, so any change
            // here changes the signature that the lookup expects.
            return ProcessValueType.GetRuntimeType(valueType, false, false);
        }


    }

    /// <summary>
    /// 表达式运算的最小单位（运算符号，值，变量）
    /// </summary>
    public class ExpressionRunPart
    {
        // 表达式树的结点
        private PanExpressionTreeNode _Node = null;
        /// <summary>
        /// Starts as the node's type and is overwritten on result parts, where the + and comparison
        /// passes read it.
        /// </summary>
        private PanExpressionValueType _ValueType = PanExpressionValueType.ErrorExpression;
        /// <summary>
        /// True for operands and false for operator, AND/OR and comma parts. The precedence passes
        /// only inspect parts where this is false.
        /// </summary>
        private bool _IsValue = false;

        /// <summary>
        /// 运算的树结点
        /// </summary>
        public PanExpressionTreeNode Node
        {
            get { return _Node; }
        }

        /// <summary>
        /// 结点类型
        /// </summary>
        public PanExpressionValueType ValueType
        {
            get 
            {
                return _ValueType;
            }
            set
            {
                _ValueType = value;
            }
        }

        /// <summary>
        /// 该结点是否是值结点
        /// </summary>
        public bool IsValue
        {
            get { return _IsValue; }
        }

        /// <summary>
        /// The evaluated value and a flag recording that SetValue ran; they are public fields, so
        /// code outside this class can also change them.
        /// </summary>
        public object _ReturnValue = null;
        public bool _HadSetValue = false;
        /// <summary>
        /// Wraps a tree node for one run, copying its type so it can later be replaced on result
        /// parts without touching the node.
        /// </summary>
        public ExpressionRunPart(PanExpressionTreeNode node)
        {
            _Node = node;
            _ValueType = node.ExpressionValueType;
            // Only the six value types make a part an operand; every other node type, such as an
            // operator, is treated as an operator by the folding passes.
            switch (node.ExpressionValueType)
            {
                case PanExpressionValueType.BoolExpression:
                case PanExpressionValueType.DateExpression:
                case PanExpressionValueType.NullValueExpression:
                case PanExpressionValueType.NumberExpression:
                case PanExpressionValueType.StringExpression:
                case PanExpressionValueType.TimeExpression:
                    _IsValue = true;
                    break;
            }
        }

        /// <summary>
        /// Used for results computed by RemoveProcessedNode: the part is an operand with no node,
        /// and its type is set by the caller.
        /// </summary>
        public ExpressionRunPart()
        {
            _IsValue = true;
        }

        public object ReturnValue 
        {
            get { return _ReturnValue; }
        }

        public bool HadSetValue
        {
            get { return _HadSetValue; }
        }

        /// <summary>
        /// Sets the flag together with the value, so a part that was assigned null can still be
        /// told apart from one that was never evaluated.
        /// </summary>
        public void SetValue(object value) 
        {
            _HadSetValue = true;
            _ReturnValue = value;
        }
    }
}
