/*
 * Registers the public methods of a given type with global registries through reflection. Methods
 * tagged with PanPlugInFunctionAttr go to PanSchemaProcedure. Methods tagged with
 * PanExpressionFunctionAttr become expression functions, with .NET parameter and return types
 * mapped to expression value types. Classes tagged with ValteRenClassAttribute have each method
 * named after a trigger time entered into PanEnvironment.CardTrigger, keyed by card name plus
 * trigger time. Registering a key that already exists needs an explicit new trigger name.
 */
using AlveLix;
using PanSchemaSimpleExpression;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VelnoNor.Attributes;
namespace PanServerExternalFunction
{
    public class ExternalFunctionInit
    {
        public static void initPlugInFunction(Type type)
        {
            // GetMethods() returns public methods only, inherited ones included, so a method must
            // be public to be found.
            MethodInfo[] methods = type.GetMethods();
            foreach (var item in methods)
            {
                var attribute = item.GetCustomAttribute(typeof(PanPlugInFunctionAttr));
                if (attribute != null)
                {
                    PanPlugInFunctionAttr pa = (PanPlugInFunctionAttr)attribute;
                    // Registration uses the short type name, not the namespace-qualified one.
                    PanSchemaProcedure.Add(pa.name, type.Name, item.Name, pa.groupName, pa.type);
                }
            }
        }


        /// <summary>
        /// 初始化用户自定义函数表达式
        /// </summary>
        /// <param name="type"></param>
        public static void initExpressionFunction(Type type)
        {

            MethodInfo[] methods = type.GetMethods();
            foreach (var item in methods)
            {
                var attribute = item.GetCustomAttribute(typeof(PanExpressionFunctionAttr));
                if (attribute != null)
                {
                    PanExpressionFunctionAttr efa = (PanExpressionFunctionAttr)attribute;
                    // The function is added to the registry first, and its signature is filled on
                    // the returned object afterwards.
                    PanExpressionFunction f = PanExpression.add(efa.category, efa.description, type.Name, item.Name);

                    PanExpressionValueType returnValueType = getValueType(item.ReturnType);

                    ParameterInfo[] parameters = item.GetParameters();

                    PanExpressionFuncionParameter[] fp = new PanExpressionFuncionParameter[parameters.Length];
                    // Each parameter's description comes from the attribute by position, with the
                    // reflected parameter name passed as well.
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        fp[i] = new PanExpressionFuncionParameter()
                        {
                            Description = efa.getParameterDescription(i, parameters[i].Name),
                            ValueType = getValueType(parameters[i].ParameterType)
                        };
                    }

                    // Every registered function gets exactly one signature, built from its actual
                    // .NET parameters and return type.
                    f.UseTypes = new PanExpressionFunctionUseType[] {
                            new PanExpressionFunctionUseType(){ 
                                Parameters= fp, 
                                ReturnParameterType = -1, 
                                ReturnValueType = returnValueType}
                   };
                }
            }
        }

        /// <summary>
        /// 初始化card trigger 通过反射
        /// </summary>
        /// <param name="type"></param>
        public static void initCardTarggerFunction(Type type)
        {
            string cardName = "";
            // Only these six exact, case-sensitive names are matched, so trigger times such as
            // BeforeWFSubmit are not picked up here.
            string[] TriggerTimesList = new string[] { "BeforeInsert", "AfterInsert", "BeforeUpdate", "AfterUpdate", "BeforeDelete", "AfterDelete" };
            // A class without the attribute registers nothing and raises no error.
            var attribute = type.GetCustomAttribute(typeof(ValteRenClassAttribute));
            if (attribute != null)
            {
                ValteRenClassAttribute av = (ValteRenClassAttribute)attribute;
                cardName = av.cardName;
                MethodInfo[] methods = type.GetMethods();
                List<string> ltm = new List<string>();
                foreach (var item in methods)
                {
                    if (TriggerTimesList.Contains(item.Name))
                    {
                        // Overloads share a name, so a name can be added twice; its second
                        // registration then finds the key already present and throws.
                        ltm.Add(item.Name);
                    }
                }
                // Goes through the overload that passes an empty trigger name, so any trigger
                // already registered for this card and time causes an exception.
                add(cardName, ltm.ToArray());
            }
        }


        /// <summary>
        /// 表单triggertimes的各种情况
        /// InsertBeforeInsert单据手工新增开始保存前
        /// InsertAfterInsert单据手工新增保存后
        /// BeforeWFSubmit单据保存前流程推送
        /// UpdateBeforeUpdate单据新增修改开始保存前
        /// UpdateAfterUpdate单据新增修改保存前
        /// UpdateBeforeWFSubmit单据新增修改保存后流程推送
        /// DeleteBeforeDelete单据删除前
        /// DeleteAfterDelete  单据删除后
        /// </summary>
        /// <param name="cardName"></param>
        /// <param name="TriggerTimes"></param>
        public static void add(string cardName, params string[] TriggerTimes)
        {
            // An empty new trigger name means an existing key is an error rather than being
            // replaced.
            add(cardName, "", TriggerTimes);
        }
        /// <summary>
        /// 给card注册一个触发器
        /// </summary>
        /// <param name="cardName"></param>
        /// <param name="TriggerTimes"></param>
        public static void add(string cardName, string newTarggerName, params string[] TriggerTimes)
        {
            string key = "";
            foreach (var item in TriggerTimes)
            {
                // Example: card "Order" with "BeforeInsert" gives the key "OrderBeforeInsert".
                key = cardName + item;
                if (PanEnvironment.CardTrigger.ContainsKey(key))
                {
                    // Times handled earlier in the loop stay registered when a later time throws.
                    if (newTarggerName == "")
                        throw new Exception("已经包含对对" + cardName + " " + item + " 触发器,项目需要请指定newTarggerName");

                    // With a new trigger name, the old entry is removed so that Add does not fail
                    // on a duplicate key.
                    PanEnvironment.CardTrigger.Remove(key);
                }
                PanEnvironment.CardTrigger.Add(key, newTarggerName);
            }
        }


        /// <summary>
        /// Maps bool to Logical and every other type, numbers and dates included, to Character.
        /// </summary>
        private static PanExpressionValueType getValueType(Type type)
        {
            PanExpressionValueType result = PanExpressionValueType.Character;
            if (type == typeof(System.Boolean))
            {
                result = PanExpressionValueType.Logical;
            }

            return result;
        }


    }
}
