/*
 * Static helpers that check expression text against descriptions of the data it may reference and,
 * on success, hand back the converted output. Each checking method first builds one or more
 * PanExpressionDataSet objects through the GetDataSet family. Those builders turn a card looked up
 * by name, an alias-to-field map or a plain field-to-type dictionary into a list of
 * PanExpressionField entries. The method then runs a fresh ValidateExpression and reads
 * ToExpression, ParameterXmlString, GetUsedFields or ThisExpressionType from it only after
 * validation returns true, so psm and parameter stay empty strings on failure. The class also
 * keeps process-wide lists of server and client executive names and converts between expression
 * value types and common value types.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections.Specialized;

using SelvaNo;
using SelvaNo.Base;
using AlveLix;

namespace PanSchemaSimpleExpression
{
    /// <summary>
    /// Holds no per-call state. The only shared state is the public static tag strings and
    /// executive lists below, which any caller can read or replace.
    /// </summary>
    public static class SimpleExpressionStaticFunction
    {
        /// <summary>
        /// Asks PanRoleStructure for the database type on every access; nothing is cached in this
        /// class.
        /// </summary>
        public static PanDataBaseType DBType
        {
            get
            {
                return PanRoleStructure.GetDBType();
            }
        }
        /// <summary>
        /// These are plain public static fields, not constants, so any code can reassign them at
        /// run time. The function tag is lower case and ends with an opening parenthesis.
        /// </summary>
        public static string RunServerExecutive_Procedure_FlagN_Tag = "RunServerExecutive_Procedure_FlagN_Info";
        public static string RunServerExecutive_Function_StartWithTag = "runserverexecutive(";
        /// <summary>
        /// Backing list shared by the whole process. The ServerExecutives setter replaces the list
        /// instance, so references taken before a set keep pointing at the old list.
        /// </summary>
        public static List<string> _ServerExecutives = new List<string>();
        public static List<string> ServerExecutives { get { return _ServerExecutives; } set {_ServerExecutives = value;}}
        /// <summary>
        /// Same pattern as the server list: a shared backing list whose property setter swaps the
        /// instance instead of copying items into it.
        /// </summary>
        public static List<string> _ClientExecutives = new List<string>();
        public static List<string> ClientExecutives { get { return _ClientExecutives; } set { _ClientExecutives=value; } }
        //用于过程的检查，公式可以是整个过程
        public static bool CheckExpressionList(string expressionLines, PanExpressionRunType runType, PanExpressionValueType returnValueType, List<PanExpressionDataSet> dataSetList,PanExpressionParameterCollection parameterCollection)
        {
            
            // Treats the text as a procedure, one expression per line. Every non-blank line is
            // validated against the same return type, parameters and data sets, and the first
            // failing line returns false without checking the lines after it.
            string expLines = expressionLines.Trim();
            string[] expLinesArray = StringProecss.SplitBy(expLines,"\n", false);

            // A null split result is handled like an empty procedure and falls through to return
            // true.
            if (expLinesArray != null)
            {
                foreach (string expStr in expLinesArray)
                {
                    // Blank lines are skipped. Each kept line is trimmed, which also strips the
                    // carriage return left behind by \r\n line ends after splitting on \n.
                    if (!StringProecss.IsTrimBlankOrNull(expStr))
                    {
                        // A new validator is created for each line, so no parse state from one
                        // line carries into the next.
                        ValidateExpression exp_v = new ValidateExpression();
                        bool isPass = exp_v.Validate(expStr.Trim(), new PanExpressionValueType[] { returnValueType}, parameterCollection, dataSetList,runType);
                        if (!isPass)
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        //用于过程的检查，公式可以是整个过程
        public static bool CheckExpressionList(string expressionLines, PanExpressionRunType runType, PanExpressionValueType returnValueType, List<PanExpressionDataSet> dataSetList, PanExpressionParameterCollection parameterCollection,List<string> returnJsCodeList)
        {
            // Runs the same line-by-line check as the overload above. It also appends the
            // converted text of each passing line to returnJsCodeList, in source order.
            string expLines = expressionLines.Trim();
            string[] expLinesArray = StringProecss.SplitBy(expLines, "\n", false);

            if (expLinesArray != null)
            {
                foreach (string expStr in expLinesArray)
                {
                    if (!StringProecss.IsTrimBlankOrNull(expStr))
                    {
                        ValidateExpression exp_v = new ValidateExpression();
                        bool isPass = exp_v.Validate(expStr.Trim(), new PanExpressionValueType[] { returnValueType }, parameterCollection, dataSetList,runType);
                        if (!isPass)
                        {
                            // Entries already added for earlier lines are not removed when a later
                            // line fails, so on false the list holds a partial result.
                            return false;
                        }
                        else
                        {
                            // The converted text is taken from the validator that just passed, so
                            // list entries line up one to one with the non-blank lines that were
                            // validated.
                            returnJsCodeList.Add(exp_v.ToExpressionWithFieldSpecialProcess());
                        }
                    }
                }
            }

            return true;
        }
        //不需要返回有效的字符,仅仅返回一个验证结果
        public static bool CheckExpression(string expression, PanExpressionValueType needReturnType, PanExpressionParameterCollection parameters, List<PanExpressionDataSet> allDataSet,PanExpressionRunType runType)
        {
            // There is no blank-expression shortcut here: even empty text goes to Validate. The
            // expression must not be null, because Trim is called on it.
            ValidateExpression exp_v = new ValidateExpression();
            return exp_v.Validate(expression.Trim(), new PanExpressionValueType[] { needReturnType }, parameters, allDataSet,runType);
        }
        public static bool CheckExpression(string cardName, string expression, out string psm, out string parameter, PanExpressionValueType valueType)
        {
            // Fixes the run type to DB and otherwise defers to the full overload.
            return CheckExpression(cardName, expression, out psm, out parameter, valueType, PanExpressionRunType.DB);
        }
        public static bool CheckExpression(string cardName, string expression, out string psm, out string parameter,PanExpressionValueType valueType,PanExpressionRunType runType)
        {
            // The out values are assigned first so that every return path leaves them defined.
            // They only change on a successful validation.
            psm = "";
            parameter = "";
 
            // A null or blank expression counts as valid and returns true with empty psm and
            // parameter, before any card lookup is done.
            if (StringProecss.IsNullOrBlank(expression))
            {
                return true;
            }

            PanExpressionParameterCollection paramCollect = new PanExpressionParameterCollection(true, false);
           
            // Exposes every field of the named card. An unknown card yields a data set with no
            // fields.
            PanExpressionDataSet dataSet = GetDataSet(cardName);

            ValidateExpression exp_v = new ValidateExpression();
            
            // This overload hands the validator a single data set and no parameter collection.
            if (exp_v.ValidateExpressionByType(expression, dataSet, valueType,runType))
            {
                // psm and parameter are both read from the same validator, and only after it has
                // passed.
                psm = exp_v.ToExpression();
                parameter = exp_v.ParameterXmlString();
                return true;
            }

            return false;
            
            

        }
        public static bool CheckExpression(string cardName, string cardAlias, NameValueCollection aliasToFields, string expression, out string psm, out string parameter,
            PanExpressionValueType valueType,PanExpressionRunType runType)
        {
            // Unlike the card-only overload, there is no blank check here, so empty text is passed
            // straight to the validator.
            psm = "";
            parameter = "";
   

            PanExpressionParameterCollection paramCollect = new PanExpressionParameterCollection(true, false);

            // Only the fields listed in aliasToFields are exposed, named by their aliases through
            // PromptInfo. See the three-argument GetDataSet below.
            PanExpressionDataSet dataSet = GetDataSet(cardName,cardAlias,aliasToFields);

            ValidateExpression exp_v = new ValidateExpression();

            if (exp_v.ValidateExpressionByType(expression, dataSet, valueType,runType))
            {
                psm = exp_v.ToExpression();
                parameter = exp_v.ParameterXmlString();
                return true;
            }

            return false;



        }
        public static bool CheckExpression(Dictionary<string, Dictionary<string, PanExpressionValueType>> dataDefinition, string expression, out string psm, out string parameter, out List<string> usedFieldNames,
            PanExpressionValueType valueType, PanExpressionRunType runType)
        {
            psm = "";
            parameter = "";
            // usedFieldNames stays null unless validation succeeds.
            usedFieldNames = null;

            PanExpressionParameterCollection paramCollect = new PanExpressionParameterCollection(true, false);


            List<PanExpressionDataSet> allDataSet = new List<PanExpressionDataSet>();

            // Builds one data set per dictionary key straight from its field-to-type map, without
            // looking up any card. The list order follows the dictionary's enumeration order.
            foreach (string cardName in dataDefinition.Keys)
            {
            
                allDataSet.Add(GetDataSet(cardName,dataDefinition[cardName]));
            }

            ValidateExpression exp_v = new ValidateExpression();
            
            
            // Unlike the card-based overloads, this passes the locally created parameter
            // collection along with the whole list of data sets.
            if (exp_v.ValidateExpressionByType(expression, paramCollect, allDataSet, valueType,runType))
            {
                psm = exp_v.ToExpression();
                // The fields the validator recorded as referenced are returned so the caller can
                // see which fields the expression depends on.
                usedFieldNames = exp_v.GetUsedFields();
                parameter = exp_v.ParameterXmlString();
                return true;
            }

            return false;



        }

        public static bool CheckExpression(PanExpressionParameterCollection parameterCollection,Dictionary<string, Dictionary<string, PanExpressionValueType>> dataDefinition, string expression, out string psm, out string parameter, ref List<string> usedFieldNames,
            PanExpressionValueType valueType, PanExpressionRunType runType)
        {
            psm = "";
            parameter = "";
            // Although usedFieldNames is passed by ref, whatever list the caller supplied is
            // replaced with null first and is set again only on success.
            usedFieldNames = null;

            List<PanExpressionDataSet> allDataSet = new List<PanExpressionDataSet>();

            foreach (string cardName in dataDefinition.Keys)
            {
                allDataSet.Add(GetDataSet(cardName, dataDefinition[cardName]));
            }

            ValidateExpression exp_v = new ValidateExpression();

            // Uses the caller's parameterCollection rather than building one, so parameters the
            // caller registered take part in validation.
            if (exp_v.ValidateExpressionByType(expression, parameterCollection, allDataSet, valueType, runType))
            {
                psm = exp_v.ToExpression();
                usedFieldNames = exp_v.GetUsedFields();
                parameter = exp_v.ParameterXmlString();
                return true;
            }

            return false;
        }

        public static bool CheckExpression(PanExpressionParameterCollection parameterCollection, Dictionary<string, Dictionary<string, PanExpressionValueType>> dataDefinition, string expression, out string psm, out string parameter, ref List<string> usedFieldNames,
            PanExpressionValueType valueType, PanExpressionRunType runType,ref List<string> errorList)
        {
            psm = "";
            parameter = "";
            // Same as the overload above, including clearing usedFieldNames up front, but it also
            // reports error messages on failure.
            usedFieldNames = null;

            List<PanExpressionDataSet> allDataSet = new List<PanExpressionDataSet>();

            foreach (string cardName in dataDefinition.Keys)
            {
                allDataSet.Add(GetDataSet(cardName, dataDefinition[cardName]));
            }

            ValidateExpression exp_v = new ValidateExpression();

            if (exp_v.ValidateExpressionByType(expression, parameterCollection, allDataSet, valueType, runType))
            {
                psm = exp_v.ToExpression();
                usedFieldNames = exp_v.GetUsedFields();
                parameter = exp_v.ParameterXmlString();

                // On success errorList is left untouched.
                return true;
            }
            else
            {
                // On failure each value in ErrorTreeNodes is cast to string and appended to
                // errorList, after any entries already in it. errorList must not be null.
                foreach (PanExpressionTreeNode error in exp_v.ErrorTreeNodes.Keys)
                {
                    errorList.Add((string)exp_v.ErrorTreeNodes[error]);
                }

                return false;
            }
        }

        public static bool CheckExpressionWithEnNameParameter(Dictionary<string, Dictionary<string, PanExpressionValueType>> dataDefinition, string expression, out string psm, out string parameter, ref List<string> usedFieldNames,
            PanExpressionValueType valueType, PanExpressionRunType runType)
        {
            // Delegates with fieldSpecialProcess set to false, so psm comes from ToExpression.
            return CheckExpressionWithEnNameParameter(dataDefinition, expression, out psm, out parameter,
                                                           ref usedFieldNames, valueType, runType, false);
        }

        public static bool CheckExpressionWithEnNameParameter(Dictionary<string, Dictionary<string, PanExpressionValueType>> dataDefinition, string expression, out string psm, out string parameter, ref List<string> usedFieldNames,
           PanExpressionValueType valueType, PanExpressionRunType runType,bool fieldSpecialProcess)//FilterEdit需要此变量遍道遍历参数
        {
            // Unlike the overloads above, usedFieldNames is not cleared here. On a blank
            // expression or a failure it keeps whatever list the caller passed in.
            psm = "";
            parameter = "";

            // A null or blank expression returns true with empty psm and parameter, and no data
            // sets are built.
            if (StringProecss.IsNullOrBlank(expression))
            {
                return true;
            }

            // This family creates its parameter collection with (true, true), whereas the
            // card-based CheckExpression overloads use (true, false).
            PanExpressionParameterCollection paramCollect = new PanExpressionParameterCollection(true, true);

            List<PanExpressionDataSet> allDataSet = new List<PanExpressionDataSet>();

            foreach (string cardName in dataDefinition.Keys)
            {
                allDataSet.Add(GetDataSet(cardName, dataDefinition[cardName]));
            }

            ValidateExpression exp_v = new ValidateExpression();


            if (exp_v.ValidateExpressionByType(expression, paramCollect, allDataSet, valueType, runType))
            {
                // fieldSpecialProcess only chooses which conversion fills psm. The parameter XML
                // and the used-field list are produced the same way in both cases.
                psm = fieldSpecialProcess ? exp_v.ToExpressionWithFieldSpecialProcess() : exp_v.ToExpression();
                parameter = exp_v.ParameterXmlString();
                usedFieldNames = exp_v.GetUsedFields();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same as the dictionary overload, but it takes data sets the caller has already built,
        /// for example from any GetDataSet variant.
        /// </summary>
        public static bool CheckExpressionWithEnNameParameter(List<PanExpressionDataSet> allDataSet, string expression, out string psm, out string parameter, ref List<string> usedFieldNames,
           PanExpressionValueType valueType, PanExpressionRunType runType, bool fieldSpecialProcess)
        {
            psm = "";
            parameter = "";

            if (StringProecss.IsNullOrBlank(expression))
            {
                return true;
            }

            PanExpressionParameterCollection paramCollect = new PanExpressionParameterCollection(true, true);

            ValidateExpression exp_v = new ValidateExpression();

            if (exp_v.ValidateExpressionByType(expression, paramCollect, allDataSet, valueType, runType))
            {
                psm = fieldSpecialProcess ? exp_v.ToExpressionWithFieldSpecialProcess() : exp_v.ToExpression();
                parameter = exp_v.ParameterXmlString();
                usedFieldNames = exp_v.GetUsedFields();
                return true;
            }

            return false;
        }

        public static bool CheckExpressionWithEnNameParameter(Dictionary<string, Dictionary<string, PanExpressionValueType>> dataDefinition, string expression, out string psm, out string parameter,
            ref List<string> usedFieldNames, ref PanExpressionValueType valueType, PanExpressionRunType runType)
        {
            // Delegates to the type-discovering overload with fieldSpecialProcess false.
            return CheckExpressionWithEnNameParameter(dataDefinition, expression, out psm, out parameter,
                                                               ref usedFieldNames, ref valueType, runType, false);
        }

        public static bool CheckExpressionWithEnNameParameter(List<PanExpressionDataSet> allDataSet,string expression,out string psm,out string parameter,
            ref List<string> usedFieldNames,ref PanExpressionValueType valueType,PanExpressionRunType runType)
        {
            // Delegates to the list-based type-discovering overload with fieldSpecialProcess
            // false.
            return CheckExpressionWithEnNameParameter(allDataSet, expression, out psm, out parameter,
                                                               ref usedFieldNames, ref valueType, runType, false);
        }

        public static bool CheckExpressionWithEnNameParameter( Dictionary<string, Dictionary<string, PanExpressionValueType>> dataDefinition, string expression, out string psm, 
            out string parameter, ref List<string> usedFieldNames,ref PanExpressionValueType valueType, PanExpressionRunType runType, bool fieldSpecialProcess)
        {
            psm = "";
            parameter = "";
            // valueType is overwritten before validation, so any value the caller passed in is
            // ignored. A failed check reports ErrorExpression through it.
            valueType = PanExpressionValueType.ErrorExpression;
            StringBuilder errBuilder = new StringBuilder();

            PanExpressionParameterCollection paramCollect = new PanExpressionParameterCollection(true, true);

            List<PanExpressionDataSet> allDataSet = new List<PanExpressionDataSet>();

            foreach (string cardName in dataDefinition.Keys)
            {
                allDataSet.Add(GetDataSet(cardName, dataDefinition[cardName]));
            }

            ValidateExpression exp_v = new ValidateExpression();


            // Validates against NullValueExpression rather than a caller-chosen type. On success
            // the type the validator settled on is returned through valueType.
            if (exp_v.ValidateExpressionByType(expression, paramCollect, allDataSet, PanExpressionValueType.NullValueExpression, runType))
            {
                psm = fieldSpecialProcess ? exp_v.ToExpressionWithFieldSpecialProcess() : exp_v.ToExpression();
                parameter = exp_v.ParameterXmlString();
                usedFieldNames = exp_v.GetUsedFields();
                // ThisExpressionType is read last, after the converted text, parameters and used
                // fields, from the same validator that passed.
                valueType = exp_v.ThisExpressionType;
                return true;
            }

            return false;
        }

        public static bool CheckExpressionWithEnNameParameter(List<PanExpressionDataSet> allDataSet, string expression, out string psm, out string parameter,
           ref List<string> usedFieldNames, ref PanExpressionValueType valueType, PanExpressionRunType runType, bool fieldSpecialProcess)
        {
            psm = "";
            parameter = "";
            // Mirrors the dictionary overload above: valueType starts as ErrorExpression and is
            // replaced only on success.
            valueType = PanExpressionValueType.ErrorExpression;
            StringBuilder errBuilder = new StringBuilder();

            PanExpressionParameterCollection paramCollect = new PanExpressionParameterCollection(true, true);
            
            ValidateExpression exp_v = new ValidateExpression();

            // Requires NullValueExpression as the type and reports the resulting
            // ThisExpressionType afterwards, so callers learn the type instead of enforcing one.
            if (exp_v.ValidateExpressionByType(expression, paramCollect, allDataSet, PanExpressionValueType.NullValueExpression, runType))
            {
                psm = fieldSpecialProcess ? exp_v.ToExpressionWithFieldSpecialProcess() : exp_v.ToExpression();
                parameter = exp_v.ParameterXmlString();
                usedFieldNames = exp_v.GetUsedFields();
                valueType = exp_v.ThisExpressionType;
                return true;
            }

            return false;
        }





        //暂时用于查询设计的FilterEdit,只有几个卡的CheckExpression
        public static bool CheckExpression(List<string> allCardName, List<string> allCardAlias, List<NameValueCollection> allAliasToFields, string expression, out string psm, out string parameter,
            PanExpressionValueType valueType, PanExpressionRunType runType)
        {
            // No blank-expression shortcut applies here.
            psm = "";
            parameter = "";

            PanExpressionParameterCollection paramCollect = new PanExpressionParameterCollection(true, false);

            List<PanExpressionDataSet> allDataSet = new List<PanExpressionDataSet>();
            
            // A null allCardName is treated as zero cards. allCardAlias and allAliasToFields are
            // read at the same index, so each must have at least as many entries as allCardName.
            int count = allCardName == null ? 0 : allCardName.Count;

            
            for (int mm = 0; mm < count; mm++)
            {
                string cardName=allCardName[mm];
                string cardAlias=allCardAlias[mm];
                NameValueCollection aliasToFields=allAliasToFields[mm];
                // Each card contributes only its aliased fields, in the order of the input lists.
                allDataSet.Add(GetDataSet(cardName, cardAlias, aliasToFields));
            }

           
            ValidateExpression exp_v = new ValidateExpression();


            // Passes the data sets with no parameter collection.
            if (exp_v.ValidateExpressionByType(expression, allDataSet, valueType,runType))
            {
                psm = exp_v.ToExpression();
                parameter = exp_v.ParameterXmlString();
                return true;
            }

            return false;
        }

        public static bool CheckExpressionAsFilter(List<string> allCardName, List<string> allCardAlias, List<NameValueCollection> allAliasToFields, List<NameValueCollection> allAliasToPsmNames, string expression, out string psm, out string parameter)
        {
            psm = "";
            parameter = "";

            // A null or blank filter is accepted as no filter, returning true with empty outputs.
            if (StringProecss.IsNullOrBlank(expression))
            {
                return true;
            }

            PanExpressionParameterCollection paramCollect = new PanExpressionParameterCollection(true, false);

            List<PanExpressionDataSet> allDataSet = new List<PanExpressionDataSet>();

            // Same parallel-list rule as above. allAliasToPsmNames is a fourth list indexed in
            // step with the others.
            int count = allCardName == null ? 0 : allCardName.Count;


            for (int mm = 0; mm < count; mm++)
            {
                string cardName = allCardName[mm];
                string cardAlias = allCardAlias[mm];
                NameValueCollection aliasToFields = allAliasToFields[mm];
                NameValueCollection aliasToPsmNames = allAliasToPsmNames[mm];
                allDataSet.Add(GetDataSet(cardName, cardAlias, aliasToFields, aliasToPsmNames));
            }


            ValidateExpression exp_v = new ValidateExpression();
            // IsFilter is set before validation so that it is in effect while
            // ValidateExpressionByType runs.
            exp_v.IsFilter = true;

            // The return type and run type are fixed rather than taken from the caller: a filter
            // must be a bool expression checked for the DBWhere run type.
            if (exp_v.ValidateExpressionByType(expression, allDataSet, PanExpressionValueType.BoolExpression, PanExpressionRunType.DBWhere))
            {
                psm = exp_v.ToExpression();
                parameter = exp_v.ParameterXmlString();
                return true;
            }

            return false;
        }

        //Web Use, because no Parammeter get PanPsm filter
        public static bool CheckExpressionAsFilter(List<PanExpressionDataSet> allDataSet, string expression,bool isPanSqlFilter, out string psm)
        {
            // Only psm is returned; no parameter XML is produced on this path.
            psm = "";

            if (StringProecss.IsNullOrBlank(expression))
            {
                return true;
            }

            // The parameter collection is created with (false, false), unlike every other method
            // in this class.
            PanExpressionParameterCollection paramCollect = new PanExpressionParameterCollection(false, false);
            
            ValidateExpression exp_v = new ValidateExpression();
            exp_v.IsFilter = true;

            if (exp_v.ValidateExpressionByType(expression, paramCollect, allDataSet, PanExpressionValueType.BoolExpression, PanExpressionRunType.DBWhere))
            {
                // isPanSqlFilter switches the output from ToExpression to ToPanSqlExpression.
                psm = isPanSqlFilter ? exp_v.ToPanSqlExpression() : exp_v.ToExpression();
                return true;
            }

            return false;
        }

        //生成数据结构
        public static PanExpressionDataSet GetDataSet(string cardName, string cardAlias, NameValueCollection aliasToFields,NameValueCollection aliasToPsmNames)
        {
            // Builds a data set named after the card but prompted with the alias, holding only the
            // fields listed in aliasToFields and tagging each with its psm name. IsCardDataset is
            // set to false.
            PanExpressionDataSet dataSetNot2XidStructure = new PanExpressionDataSet();

            dataSetNot2XidStructure.Name = cardName;
            dataSetNot2XidStructure.IsCardDataset = false;

            PanCard card = PanCardStructure.GetCardByName(cardName);

            dataSetNot2XidStructure.PromptName = cardAlias;

            // If the card is not found, the data set keeps its name and alias but has no fields.
            if (card != null)
            {
                // Each alias maps to a real field name on the card. Every mapped name must exist
                // there, because the returned field is used without a null check.
                foreach (string aliasName in aliasToFields.AllKeys)
                {
                    string realName = aliasToFields[aliasName];
                    // The psm name is looked up by the same alias key. A key missing from a
                    // NameValueCollection gives null.
                    string psmName = aliasToPsmNames[aliasName];
                    PanCardField field = card.GetFieldByName(realName);

                    PanExpressionField structureField = new PanExpressionField();

                    structureField.Name = field.Name;
                    structureField.PromptInfo = aliasName;
                    structureField.IsXid = false;
                    structureField.PsmName = psmName;
                    // The card field type is converted to an expression value type so the
                    // validator can type-check references to the field.
                    structureField.ValueType= PanEnumStringType.PanCardFieldTypeToExpressionValueType(field.Type);

                    dataSetNot2XidStructure.Fields.Add(structureField);

                    // A field that has both a dependent field and a value set gets a second,
                    // Xid-typed entry right after it. For example, a field named Dept with alias
                    // Section adds Dept_Xid, prompted Section_外键, whose psm name is read from the
                    // key Section_外键.
                    if (field.DependentField != null)
                    {//Field is a dependentField
                        if (field.ValueSet != null)
                        {//深度链接\ID字段，需要添加一个xid类型字段

                            PanExpressionField structureField2 = new PanExpressionField();

                            structureField2.Name = field.Name + "_Xid";
                            structureField2.PromptInfo = aliasName+"_外键";
                            // The extra entry's psm name comes from aliasToPsmNames under the
                            // suffixed alias, so that map needs an entry for it as well as for the
                            // plain alias.
                            string psmName2 = aliasToPsmNames[aliasName + "_外键"];
                            structureField2.PsmName = psmName2;
                            structureField2.IsXid = true;
                            structureField2.ValueType = PanEnumStringType.PanCardFieldTypeToExpressionValueType(PanCardFieldType.XidField);

                            dataSetNot2XidStructure.Fields.Add(structureField2);
                        }
                    }
                }


            }

   


            return dataSetNot2XidStructure;

        }

        public static PanExpressionDataSet GetDataSet(string cardName, string cardAlias, NameValueCollection aliasToFields)
        {
            // Same as the four-argument builder, but without psm names. For the extra Xid entry
            // the prompt is the alias plus _Xid, and no PsmName is set.
            PanExpressionDataSet dataSetNot2XidStructure = new PanExpressionDataSet();

            dataSetNot2XidStructure.Name = cardName;
            dataSetNot2XidStructure.IsCardDataset = false;

            PanCard card = PanCardStructure.GetCardByName(cardName);


            dataSetNot2XidStructure.PromptName = cardAlias;

            if (card != null)
            {
                // Fields are added in the key order of aliasToFields, and each mapped name must
                // exist on the card.
                foreach (string aliasName in aliasToFields.AllKeys)
                {
                    string realName = aliasToFields[aliasName];
                    PanCardField field = card.GetFieldByName(realName);

                    PanExpressionField structureField = new PanExpressionField();

                    structureField.Name = field.Name;
                    structureField.PromptInfo = aliasName;
                    structureField.IsXid = false;
                
                    structureField.ValueType = PanEnumStringType.PanCardFieldTypeToExpressionValueType(field.Type);


                    dataSetNot2XidStructure.Fields.Add(structureField);

                    // The same dependent-field and value-set rule adds the Xid entry here. For
                    // field Dept with alias Section, the extra entry is Dept_Xid prompted
                    // Section_Xid.
                    if (field.DependentField != null)
                    {//深度链接\ID字段，需要添加一个xid类型字段
                        if (field.ValueSet != null)
                        {
                            PanExpressionField structureField2 = new PanExpressionField();

                            structureField2.Name = field.Name + "_Xid";
                            structureField2.PromptInfo = aliasName + "_Xid";
                            structureField2.IsXid = true;
                            structureField2.ValueType = PanEnumStringType.PanCardFieldTypeToExpressionValueType(PanCardFieldType.XidField);


                            dataSetNot2XidStructure.Fields.Add(structureField2);
                        }
                    }

                }

               
            }




            return dataSetNot2XidStructure;

        }
        public static PanExpressionDataSet GetDataSet(string cardName, Dictionary<string, PanExpressionValueType> fieldToValueTypes)
        {
            // Builds fields purely from the dictionary without consulting PanCardStructure. Each
            // field name doubles as its prompt, the card name doubles as the data set prompt, and
            // no Xid entries are added.
            PanExpressionDataSet dataSetNot2XidStructure = new PanExpressionDataSet();

            dataSetNot2XidStructure.Name = cardName;
            dataSetNot2XidStructure.PromptName = cardName;

            dataSetNot2XidStructure.IsCardDataset = false;


            foreach (string fieldName in fieldToValueTypes.Keys)
            {
                PanExpressionField structureField = new PanExpressionField();

                structureField.Name = fieldName;
                structureField.PromptInfo = fieldName;
                structureField.IsXid = false;
                // The value type is taken as given, with no conversion from a card field type.
                structureField.ValueType = fieldToValueTypes[fieldName];


                dataSetNot2XidStructure.Fields.Add(structureField);
            }




            return dataSetNot2XidStructure;

        }
        //生成一个卡的数据集
        public static PanExpressionDataSet GetDataSet(string cardName)
        {
            // Exposes every field of the card, using descriptions as prompts. Unlike the other
            // builders, it does not set IsCardDataset, so that property keeps the
            // PanExpressionDataSet default.
            PanExpressionDataSet dataSetNot2XidStructure = new PanExpressionDataSet();

            dataSetNot2XidStructure.Name = cardName;

            PanCard card = PanCardStructure.GetCardByName(cardName);

            // Falls back to the raw card name as the prompt when the card is not found; the data
            // set then has no fields.
            dataSetNot2XidStructure.PromptName = card != null ? card.Description : cardName;

            if (card != null)
            {
                PanCardField[] fields = card.CardFields;

                foreach (PanCardField field in fields)
                {
                    PanExpressionField structureField = new PanExpressionField();

                    structureField.Name = field.Name;
                    structureField.PromptInfo = field.Description;
                    structureField.IsXid = false;
                    structureField.ValueType = PanEnumStringType.PanCardFieldTypeToExpressionValueType(field.Type);


                    dataSetNot2XidStructure.Fields.Add(structureField);

                    // Adds the Xid companion for dependent fields that have a value set. For a
                    // field Dept described as Department, the extra entry is Dept_Xid prompted
                    // Department_Xid.
                    if (field.DependentField != null)
                    {//深度链接\ID字段，需要添加一个xid类型字段
                        if (field.ValueSet != null)
                        {
                            PanExpressionField structureField2 = new PanExpressionField();

                            structureField2.Name = field.Name + "_Xid";
                            structureField2.PromptInfo = field.Description + "_Xid";
                            structureField2.IsXid = true;
                            structureField2.ValueType = PanEnumStringType.PanCardFieldTypeToExpressionValueType(PanCardFieldType.XidField);

                            dataSetNot2XidStructure.Fields.Add(structureField2);
                        }
                    }


                }


            }

            return dataSetNot2XidStructure;

        }

        public static PanExpressionDataSet GetDataSetWithDBName(string cardName)
        {
            // Same as the single-card GetDataSet, but prompts use database names (card.Name and
            // field.Name) instead of descriptions. IsCardDataset is likewise left at its default.
            PanExpressionDataSet dataSetNot2XidStructure = new PanExpressionDataSet();

            dataSetNot2XidStructure.Name = cardName;

            PanCard card = PanCardStructure.GetCardByName(cardName);

            dataSetNot2XidStructure.PromptName = card != null ? card.Name : cardName;

            if (card != null)
            {
                PanCardField[] fields = card.CardFields;

                foreach (PanCardField field in fields)
                {
                    PanExpressionField structureField = new PanExpressionField();

                    structureField.Name = field.Name;
                    structureField.PromptInfo = field.Name;
                    structureField.IsXid = false;
                    structureField.ValueType = PanEnumStringType.PanCardFieldTypeToExpressionValueType(field.Type);


                    dataSetNot2XidStructure.Fields.Add(structureField);

                    // For a field Dept, the extra entry is Dept_Xid and is also prompted Dept_Xid,
                    // since prompts here are names.
                    if (field.DependentField != null)
                    {//深度链接\ID字段，需要添加一个xid类型字段
                        if (field.ValueSet != null)
                        {
                            PanExpressionField structureField2 = new PanExpressionField();

                            structureField2.Name = field.Name + "_Xid";
                            structureField2.PromptInfo = field.Name + "_Xid";
                            structureField2.IsXid = true;
                            structureField2.ValueType = PanEnumStringType.PanCardFieldTypeToExpressionValueType(PanCardFieldType.XidField);

                            dataSetNot2XidStructure.Fields.Add(structureField2);
                        }
                    }


                }


            }

            return dataSetNot2XidStructure;

        }

      

        public static PanExpressionValueType ConvertToExpValueType(PanCommonValueType commonType)
        {
            // Maps the five common value types one to one. Any other value gives ErrorExpression.
            switch (commonType)
            {
                case PanCommonValueType.CommonBoolType:
                    return PanExpressionValueType.BoolExpression;

                case PanCommonValueType.CommonDateType:
                    return PanExpressionValueType.DateExpression;
                case PanCommonValueType.CommonTimeType:
                    return PanExpressionValueType.TimeExpression;
                case PanCommonValueType.CommonStringType:
                    return PanExpressionValueType.StringExpression;
                case PanCommonValueType.CommonNumberType:
                    return PanExpressionValueType.NumberExpression;
                default:
                    return PanExpressionValueType.ErrorExpression;
                
            }
        }

        public static PanCommonValueType ConvertToCommonType(PanExpressionValueType expType)
        {
            // Reverse of the mapping above, except that any expression type outside the five, such
            // as ErrorExpression or NullValueExpression, falls back to CommonStringType. The round
            // trip is therefore lossy: an unmapped common type becomes ErrorExpression, then
            // CommonStringType, then StringExpression.
            switch (expType)
            {
                case PanExpressionValueType.BoolExpression:
                    return PanCommonValueType.CommonBoolType;
                case PanExpressionValueType.DateExpression:
                    return PanCommonValueType.CommonDateType;
                case PanExpressionValueType.NumberExpression:
                    return PanCommonValueType.CommonNumberType;
                case PanExpressionValueType.TimeExpression:
                    return PanCommonValueType.CommonTimeType;
                case PanExpressionValueType.StringExpression:
                    return PanCommonValueType.CommonStringType;
                default:
                    return PanCommonValueType.CommonStringType;

            }
        }

    }
}
