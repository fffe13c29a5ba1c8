/*
 * Gathers the variables an expression may refer to. They are stored as keys of a per-instance
 * Hashtable whose values are always null. Each new collection starts with the entries of two
 * static tables that are built on first use: one variable per function in
 * ValidateExpression.FunctionCollection.Functions, and a global table that starts empty. Callers
 * then add parameters and dataset fields. Lookup by name scans every key and compares
 * PanExpressionName without regard to case.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml.Serialization;

namespace PanSchemaSimpleExpression
{
    public class PanExpressionVariableCollection
    {
        /// <summary>
        /// Built once on first access and then kept. Functions added to the function collection
        /// afterwards are not included.
        /// </summary>
        private static Hashtable _AllFunctionVariable = null;

        private static Hashtable AllFunctionVariable
        {
            get
            {
                if (_AllFunctionVariable == null)
                {
                    _AllFunctionVariable = new Hashtable();
                    foreach (PanExpressionFunction function in ValidateExpression.FunctionCollection.Functions)
                    {
                        PanExpressionVariable variable = new PanExpressionVariable();
                        variable.TrueName = function.Name;
                        variable.Name = function.Name;
                        variable.ShortName = function.Name;
                        // Function variables carry ErrorExpression as their type, so GetValueType
                        // on a function name gives ErrorExpression.
                        variable.ValueType = PanExpressionValueType.ErrorExpression;
                        variable.VariableType = PanExpressionVariableType.Function;
                        // The key is the variable object itself. PanExpressionVariable does not
                        // override Equals or GetHashCode, so two functions with the same name
                        // become two separate keys.
                        _AllFunctionVariable.Add(variable, null);
                    }
                }
                return _AllFunctionVariable;
            }
        }


        private static Hashtable _AllGlobalVariable = null;


        private static Hashtable AllGlobalVariable
        {
            get
            {
                if (_AllGlobalVariable == null)
                {
                    _AllGlobalVariable = new Hashtable();
                }
                return _AllGlobalVariable;
            }
        }



        /// <summary>
        /// Hashtable enumeration order is not defined. When two variables share a name, the one the
        /// name indexer returns is not fixed.
        /// </summary>
        private Hashtable AllVariables = new Hashtable();


        public PanExpressionVariableCollection()
        {
            // The same static variable objects go into every collection, so changing one of them
            // is seen by all collections.
            ICollection variables = AllFunctionVariable.Keys;
            foreach (PanExpressionVariable variable in variables)
            {
                this.Add(variable);
            }

            variables = AllGlobalVariable.Keys;
            foreach (PanExpressionVariable variable in variables)
            {
                this.Add(variable);
            }
        }


        public PanExpressionVariable this[string name]
        {
            get
            {
                foreach (PanExpressionVariable variable in AllVariables.Keys)
                {
                    // Globals must be looked up with their "G." prefix. Example: a global named
                    // "X" is found by "g.x" but not by "X".
                    if (String.Compare(variable.PanExpressionName, name, true) == 0)
                    {
                        return variable;
                    }
                }
                return null;
            }
        }

        public PanExpressionValueType GetValueType(String name)
        {
            PanExpressionVariable panVariable = this[name];
            // A missing name also gives ErrorExpression, so the result cannot tell an unknown name
            // from a function.
            return panVariable == null ? PanExpressionValueType.ErrorExpression : panVariable.ValueType;
        }



        /// <summary>
        /// 添加变量
        /// </summary>
        /// <param name="value">变量</param>
        public void Add(PanExpressionVariable value)
        {
            // Hashtable.Add throws ArgumentException when the same object is added twice.
            // Different objects with the same name are accepted.
            AllVariables.Add(value, null);
        }

        public void Add(PanExpressionParameterCollection values)
        {
            if (values != null)
            {
                int count = values.Count;

                for (int i = 0; i < count; i++)
                {
                    // Name and TrueName both take the parameter name, and ShortName takes its
                    // prompt. Example: a parameter "P1" becomes a Parameter variable that runs as
                    // "Paramete_P1".
                    PanExpressionParameter t = values[i];

                    PanExpressionVariable variable = new PanExpressionVariable();
                    variable.Name = t.Name;
                    variable.ShortName = t.PromptInfo;
                    variable.TrueName = t.Name;
                    variable.ValueType = t.ValueType;
                    variable.VariableType = PanExpressionVariableType.Parameter;
                    Add(variable);
                }
            }
        }

        /// <summary>
        /// 添加数据集变量
        /// </summary>
        public void Add(PanExpressionDataSet PanDataSet)
        {
            if (PanDataSet != null)
            {
                foreach (PanExpressionField field in PanDataSet.Fields)
                {
                    PanExpressionVariable variable = new PanExpressionVariable();
                    // Name joins the prompt names for display. TrueName joins the real names in
                    // the "DataSet.Field" form that GetFieldName splits. Example: dataset "T1"
                    // with field "F1" gives TrueName "T1.F1".
                    variable.Name = PanDataSet.PromptName + "." + field.PromptInfo;
                    variable.TrueName = PanDataSet.Name + "." + field.Name;
                    variable.ShortName = field.PromptInfo;
                    variable.PsmName = field.PsmName;
                    variable.ValueType = field.ValueType;
                    // An XID field becomes Field_Xid. Both field kinds are treated the same way
                    // when converted to run strings.
                    variable.VariableType = field.IsXid ? PanExpressionVariableType.Field_Xid : PanExpressionVariableType.Field;
                    Add(variable);
                }
            }
        }

        /// <summary>
        /// 是否包含指定对象
        /// </summary>
        /// <param name="item">要检查的对象</param>
        /// <returns>包含返回true，否则返回false</returns>
        public bool Contains(PanExpressionVariable item)
        {
            // Checks that this exact object is present. To test for a name, use the name indexer.
            return AllVariables.ContainsKey(item);
        }

        /// <summary>
        /// 删除指定对象
        /// </summary>
        /// <param name="obj">要删除的对象</param>
        public void Remove(PanExpressionVariable obj)
        {
            // Hashtable.Remove does nothing for an absent key. Removing a shared function variable
            // affects only this instance's table.
            AllVariables.Remove(obj);
        }
    }
}
