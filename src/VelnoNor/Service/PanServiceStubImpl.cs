/*
 * Walks a user's organization chain with SQL queries through a lazily resolved domain DAO, and
 * runs plugin methods found by name on objects fetched from the Spring application context. The
 * procedure-based RunServerFunction overloads work out parameter types, fill a 15-slot
 * system-parameter array, and hand off to one of the lookup-and-invoke overloads; RunCardTrigger
 * does the same work inline for card triggers. For a singleton object, a new SyviVo is appended as
 * an extra last argument and receives the system parameters. A non-singleton object receives them
 * itself through a method found by name. The target method must return bool, which becomes flag;
 * message is read from whichever object received the system parameters, and paramObjects is
 * replaced by the argument array so by-ref outputs reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Spring.Context;
using Spring.Context.Support;
using AlveLix;
using Spring.Data;
using Spring.Data.Core;
using System.Data;
using System.Reflection;
using System.Collections.Specialized;
using PanSchema.DomainObject;
using System.Data.SqlClient;
using VelnoNor.Core;
using SelvaNo;
using Common.Logging;
using SelvaNo.Base;
using System.Globalization;

namespace VelnoNor.Service
{
    /// <summary>
    /// Serves both IPanServiceStub and ITarget; the only instance state is the cached DAO.
    /// </summary>
    public class PanServiceStubImpl : VelnoNor.Service.IPanServiceStub, VelnoNor.DAL.ITarget
    {
        private static readonly ILog LOG = LogManager.GetLogger("PanServiceStubImpl");
        /// <summary>
        /// Backing field for domainDao; null until the first access.
        /// </summary>
        private VelnoNor.DAL.IDomainDao _domainDao;
        public const string WorkFlowOrgTableName = "D_Organization";
        /// <summary>
        /// Names of the initialization methods looked up by reflection on non-singleton plugin
        /// objects. The string[] overload uses the first and the object[] paths use the second.
        /// </summary>
        public const string ExternalIntializeFunction = "InitializeSystemParameter";
        public const string ExternalIntializeObjFunction = "InitializeSystemParameterObj";
        /// <summary>
        /// Resolves the "DomainDao" object from the Spring context on first use. Because of the
        /// "as" cast, a missing or wrongly typed object leaves the field null, and the lookup
        /// repeats on the next access.
        /// </summary>
        private VelnoNor.DAL.IDomainDao domainDao
        {
            get
            {
                if (_domainDao == null)
                {
                    _domainDao = ServiceObjectFactory.ApplicationContext.GetObject("DomainDao") as VelnoNor.DAL.IDomainDao;
                }
                return _domainDao;
            }
        }
        /// <summary>
        /// Returns the RecordID of the parent node of the given organization. Two queries are
        /// needed because parentid holds the parent's ID, not its RecordID. Throws when the node
        /// has no parent.
        /// </summary>
        public string GetParentOrgID(AlveLix.PanSession panSession, string CurrentOrgID)
        {
            String organization_Node = "Organization_Node";
            // CurrentOrgID is parsed as a decimal and re-formatted before it goes into the SQL, so
            // only a number is embedded; for example "1,234" parses to 1234 and is written as
            // "1234", while non-numeric text throws a FormatException before any query runs.
            string sql = "select parentid from " + organization_Node + " where cardname='D_Organization' and RecordID=" + decimal.Parse(CurrentOrgID, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);

            // A null or DBNull parentid means there is no row or no parent, and is reported as a
            // missing department.
            object result_parentorgID = this.domainDao.selectScalar(panSession, sql);
            if (AlveLix.Check.IsNullOrDBNull(result_parentorgID))
            {
                throw new Exception("找不到用户所属部门");
            }

            // Maps the parent's ID back to its RecordID, the form that CurrentOrgID and the
            // callers use.
            string sql_recordID = "select RecordID from " + organization_Node + " where cardname='D_Organization' and ID=" + result_parentorgID.ToString();
            object result_recordID = this.domainDao.selectScalar(panSession, sql_recordID);
            return result_recordID.ToString();
        }

        /// <summary>
        /// Returns the user's organization followed by all of its ancestors, nearest first. For
        /// example, a user in org 30 under 20 under root 10 gives [30, 20, 10]. An unknown user or
        /// an empty org column gives an empty collection.
        /// </summary>
        public StringCollection GetOrg(AlveLix.PanSession panSession, string CurrentUserCode)
        {
            StringCollection sc = new StringCollection();
            // Single quotes are doubled so the code stays inside the string literal, for example
            // O'Neil becomes O''Neil; a null code searches for the empty string.
            string sql = "select orgname_xid from d_user where code='" + (CurrentUserCode == null ? "" : CurrentUserCode.Replace("'", "''")) + "'";

            object result_userOrgID = this.domainDao.selectScalar(panSession, sql);

            if (!AlveLix.Check.IsNullOrDBNull(result_userOrgID))
            {
                String currentOrgID = result_userOrgID.ToString();

                addOrgtoSC(panSession, currentOrgID, sc);
            }

            return sc;
        }

        /// <summary>
        /// Adds orgId, then recurses on its parent until the parent lookup throws.
        /// </summary>
        private void addOrgtoSC(AlveLix.PanSession panSession, string orgId, StringCollection sc)
        {
            sc.Add(orgId);
            try
            {
                // The exception GetParentOrgID throws at the root is what ends the recursion. Any
                // other exception from the lookup also silently ends the walk, and the IDs
                // gathered so far are kept.
                addOrgtoSC(panSession, GetParentOrgID(panSession, orgId), sc);
            }
            catch (Exception)
            {
            }
        }

         
        /// <summary>
        /// Callers unbox the Invoke result straight to Boolean, so a method with any other return
        /// type is rejected here with a clear message.
        /// </summary>
        private void  CheckMethod(System.Reflection.MethodInfo method)
        {
            if (method.ReturnType != typeof(bool))
            {
                throw new Exception("方法:" + method.Name + " 返回类型应为bool");
            }
        }

        /// <summary>
        /// Resolves an executive name to code to run. A registered ProcedureData takes precedence;
        /// otherwise the PanExecutive's procedure is used. If neither exists, nothing is thrown:
        /// the outcome is reported through flag and message.
        /// </summary>
        public void RunServerFunction(AlveLix.PanSession panSession, string executiveName, string cardName, List<DataRow> selectedDataRowList, decimal recordId, DataRow currentRow, string docType, decimal checkDocId, VelnoNor.Core.AbstractDomainObject dataObject, ref object[] paramObjects, ref Boolean flag, ref string message)
        {
            // Found entries go to the ProcedureData overload with no task, so slot 14 of the
            // system parameters becomes "".
            AlveLix.ProcedureData pdata = AlveLix.PanSchemaProcedure.Get(executiveName);
            if (pdata != null)
            {
                this.RunServerFunction(panSession, pdata, cardName, selectedDataRowList, recordId, currentRow, docType, checkDocId, dataObject, null, ref paramObjects, ref flag, ref message);
            }
            else
            {
                // Every link in the chain executive → AppProcesses → Procedure must be present, or
                // the call falls through to the "not found" result.
                SelvaNo.Base.PanExecutive executive = SelvaNo.PanRoleStructure.GetExecutive(executiveName);
                if ((executive != null) && executive.AppProcesses != null && executive.AppProcesses.Procedure != null)
                {
                    this.RunServerFunction(panSession, executive.AppProcesses.Procedure, cardName, selectedDataRowList, recordId, currentRow, docType, checkDocId, dataObject, ref paramObjects, ref flag, ref message);
                }
                else
                {
                    // Reports failure with a message meaning no matching handler was found for the
                    // name.
                    flag = false;
                    message = "没有找到对应的处理功能：" + executiveName;
                }
            }
        }

        /// <summary>
        /// Same as the task-aware overload, with task passed as null.
        /// </summary>
        public void RunServerFunction(AlveLix.PanSession panSession, SelvaNo.Base.PanProcedure procedure, string cardName, List<DataRow> selectedDataRowList, decimal recordId, DataRow currentRow, string docType, decimal checkDocId, VelnoNor.Core.AbstractDomainObject dataObject, ref object[] paramObjects, ref Boolean flag, ref string message)
        {
            this.RunServerFunction(panSession, procedure, cardName, selectedDataRowList, recordId, currentRow, docType, checkDocId, dataObject, null, ref paramObjects, ref flag, ref message);
        }

        /// <summary>
        /// Builds the reflection signature from the procedure's declared parameters, then delegates
        /// to the invoker that takes modifiers and runtime types.
        /// </summary>
        public void RunServerFunction(AlveLix.PanSession panSession, SelvaNo.Base.PanProcedure procedure, string cardName, List<DataRow> selectedDataRowList, decimal recordId, DataRow currentRow, string docType, decimal checkDocId, VelnoNor.Core.AbstractDomainObject dataObject, VelnoNor.ExternalServiceInterface.ITaskInfo task, ref object[] paramObjects, ref Boolean flag, ref string message)
        {
            // Inputs come first, then outputs, so paramObjects must be supplied in that same
            // order. For example, 2 inputs and 1 output give types [in0, in1, out0] and modifiers
            // [false, false, true].
            int totalParaNum = procedure.InputParameters.Length + procedure.OutputParameters.Length;

            Type[] parameterTypes = new Type[totalParaNum];
            ParameterModifier parameterModifier = new System.Reflection.ParameterModifier();

            // With no declared parameters, the default modifier is left as is; the invoker never
            // indexes it, because its copy loop runs zero times.
            if (totalParaNum > 0)
            {
                parameterModifier = new System.Reflection.ParameterModifier(totalParaNum);
                int j = 0;
                foreach (PanParameters inputParameter in procedure.InputParameters)
                {
                    // Passing true to GetRuntimeType for outputs, and false for inputs, is the
                    // only difference between the two loops besides the modifier flag.
                    AlveLix.PanCommonValueType valueType = AlveLix.ProcessValueType.ToPanCommonValueType(inputParameter.Type.ToString());
                    parameterTypes[j] = AlveLix.ProcessValueType.GetRuntimeType(valueType, false);
                    parameterModifier[j] = false;
                    j++;
                }
                foreach (PanParameters outputParameter in procedure.OutputParameters)
                {
                    AlveLix.PanCommonValueType valueType = AlveLix.ProcessValueType.ToPanCommonValueType(outputParameter.Type.ToString());
                    parameterTypes[j] = AlveLix.ProcessValueType.GetRuntimeType(valueType, true);
                    parameterModifier[j] = true;
                    j++;
                }
            }

            // Slot layout shared by every caller of the initialization methods: 0–5 are user and
            // role identity from the session, 6 the card, 7 the selected rows, 8 the record id, 9
            // the current row, 10 the document type, 11 checkDocId, 13 the domain object and 14
            // the task id text.
            object[] systemParametersValue = new object[15];
            systemParametersValue[0] = panSession.User;
            systemParametersValue[1] = panSession.UserID;
            systemParametersValue[2] = panSession.UserName;
            systemParametersValue[3] = panSession.RoleCode;
            systemParametersValue[4] = panSession.RoleID;
            systemParametersValue[5] = panSession.RoleName;
            systemParametersValue[6] = cardName;
            systemParametersValue[7] = selectedDataRowList;
            systemParametersValue[8] = recordId;
            systemParametersValue[9] = currentRow;
            systemParametersValue[10] = docType;
            systemParametersValue[11] = checkDocId;
            systemParametersValue[13] = dataObject;
            // The task id is passed as text, and is "" when there is no task.
            systemParametersValue[14] = (task == null ? "" : task.ID.ToString());

            // runTimeTypes and pm are passed by ref, so after this call the local arrays may hold
            // the extended signature built for singleton objects.
            this.RunServerFunction(panSession, procedure, ref parameterModifier, ref parameterTypes, ref systemParametersValue, ref paramObjects, ref flag, ref message);

        }

        /// <summary>
        /// Same slot layout as the procedure overload, but it has no declared parameter types; the
        /// invoker it calls infers them from the argument values.
        /// </summary>
        public void RunServerFunction(AlveLix.PanSession panSession, AlveLix.ProcedureData procedure, string cardName, List<DataRow> selectedDataRowList, decimal recordId, DataRow currentRow, string docType, decimal checkDocId, VelnoNor.Core.AbstractDomainObject dataObject, VelnoNor.ExternalServiceInterface.ITaskInfo task, ref object[] paramObjects, ref Boolean flag, ref string message)
        {
            object[] systemParametersValue = new object[15];
            systemParametersValue[0] = panSession.User;
            systemParametersValue[1] = panSession.UserID;
            systemParametersValue[2] = panSession.UserName;
            systemParametersValue[3] = panSession.RoleCode;
            systemParametersValue[4] = panSession.RoleID;
            systemParametersValue[5] = panSession.RoleName;
            systemParametersValue[6] = cardName;
            systemParametersValue[7] = selectedDataRowList;
            systemParametersValue[8] = recordId;
            systemParametersValue[9] = currentRow;
            systemParametersValue[10] = docType;
            systemParametersValue[11] = checkDocId;
            systemParametersValue[12] = "";
            systemParametersValue[13] = dataObject;
            systemParametersValue[14] = (task == null ? "" : task.ID.ToString());

            // The final invoker derives parameter types from paramObjects itself.
            this.RunServerFunction(panSession, procedure, ref systemParametersValue, ref paramObjects, ref flag, ref message);

        }

        /// <summary>
        /// Invokes ClassName.FunctionName from the procedure's external function. ClassName is used
        /// as a Spring object name, not as a .NET type name.
        /// </summary>
        public void RunServerFunction(AlveLix.PanSession panSession, SelvaNo.Base.PanProcedure procedure, ref System.Reflection.ParameterModifier pm, ref Type[] runTimeTypes, ref object[] systemParametersValue, ref object[] paramObjects, ref Boolean flag, ref string message)
        {
            string objName = procedure.ExternalFunction.ClassName;
            string methodName = procedure.ExternalFunction.FunctionName;

            RunServerFunctionClass runServerFun = new RunServerFunctionClass();
            runServerFun.UserSession = panSession;

            Type externalRunType = null;
            object externalObj = null;
            System.Reflection.MethodInfo methodInfo = null;
            object[] runTimeParams = paramObjects;
            try
            {
                Boolean isSingleton = true;
                PanServerExternalFunction.SyviVo extRuntimeInstance = null;
                // A name the context does not know is reported as a missing service.
                externalObj = ServiceObjectFactory.ApplicationContext.GetObject(objName);
                if (externalObj == null)
                {
                    throw new Exception("找不到服务:" + objName);
                }
                externalRunType = externalObj.GetType();
                // The singleton test picks the calling convention: shared objects get a per-call
                // SyviVo argument, other objects are initialized directly.
                isSingleton = ServiceObjectFactory.ApplicationContext.IsSingleton(objName);

                #region Summary
                //Summary: 当服务使用为Request时，则对入口函数参数个数做了优化
                //parameterTypes,runTimeParams,parameterModifier都加了一个参数。
                if (isSingleton)
                {
                    // A new SyviVo on every call keeps the per-call system parameters and message
                    // off the shared singleton object.
                    extRuntimeInstance = new PanServerExternalFunction.SyviVo();

                    List<Type> parameterTypesList = new List<Type>();
                    List<Object> runTimeParamsList = new List<object>();
                    ParameterModifier parameterModifierOne = new System.Reflection.ParameterModifier(runTimeTypes.Length + 1);

                    int i = 0;
                    // runTimeParams must have at least runTimeTypes.Length elements, or this copy
                    // throws IndexOutOfRangeException.
                    for (; i < runTimeTypes.Length; i++)
                    {
                        parameterTypesList.Add(runTimeTypes[i]);
                        runTimeParamsList.Add(runTimeParams[i]);
                        parameterModifierOne[i] = pm[i];
                    }
                    //此时i为runTimeTypes.Length;
                    parameterTypesList.Add(extRuntimeInstance.GetType());
                    // For example, types [string, int&] with modifiers [false, true] become
                    // [string, int&, SyviVo] and [false, true, true], and the arguments become [a,
                    // b, instance].
                    runTimeTypes = parameterTypesList.ToArray();
                    runTimeParamsList.Add(extRuntimeInstance);
                    runTimeParams = runTimeParamsList.ToArray();
                    parameterModifierOne[i] = true;
                    pm = parameterModifierOne;

                    System.Reflection.ParameterModifier[] arrayPM = new System.Reflection.ParameterModifier[] { pm };
                    methodInfo = externalRunType.GetMethod(methodName, runTimeTypes, arrayPM); // 只有这个函数有指定参数类型的递增重载功能
                    // A plugin class that derives from SyviVo may declare the method without the
                    // extra argument; in that case the plugin object itself takes the instance's
                    // role.
                    if (methodInfo == null && externalObj is PanServerExternalFunction.SyviVo)
                    {
                        //插件方法未声明SyviVo参数时，由插件对象自身接收系统参数
                        extRuntimeInstance = (PanServerExternalFunction.SyviVo)externalObj;
                        extRuntimeInstance.Message = ""; //单例插件对象每次运行前清除上次的消息，同每次新建的SyviVo
                        runTimeParams = paramObjects;
                        // The retry uses only the original i types and no modifiers, and the
                        // arguments go back to the caller's unextended array.
                        methodInfo = externalRunType.GetMethod(methodName, parameterTypesList.GetRange(0, i).ToArray());
                    }
                    if (methodInfo == null)
                    {
                        throw new Exception("无法找到方法" + methodName);
                    }
                    // System parameters are set after the method is resolved and before it runs,
                    // on either the new instance or the plugin itself.
                    extRuntimeInstance.InitializeSystemParameterObj(systemParametersValue, runServerFun);
                }
                else
                {
                    System.Reflection.ParameterModifier[] arrayPM = new System.Reflection.ParameterModifier[] { pm };
                    // Non-singleton objects are matched on the declared signature alone, with no
                    // extra argument.
                    methodInfo = externalRunType.GetMethod(methodName, runTimeTypes, arrayPM); // 无return的可能
                    if (methodInfo == null)
                    {
                        throw new Exception("无法找到方法" + methodName);
                    }
                    // The object must expose exactly one public method named
                    // InitializeSystemParameterObj; Type.GetMethod(string) throws
                    // AmbiguousMatchException when there are overloads.
                    externalRunType.GetMethod(ExternalIntializeObjFunction).Invoke(externalObj,
                        new object[] { systemParametersValue, runServerFun });                
                }
                #endregion 

                CheckMethod(methodInfo);
                // MethodBase.Invoke writes by-ref results back into runTimeParams, which is how
                // outputs reach the caller.
                flag = (Boolean)methodInfo.Invoke(externalObj, runTimeParams);
                if (!isSingleton)
                {
                    // Message is read from the object that received the system parameters,
                    // matching the branch taken above.
                    message = ((PanMessageClass)externalObj).Message;
                }
                else
                {
                    message = ((PanMessageClass)extRuntimeInstance).Message;
                }
                // In the singleton path the returned array carries the appended instance as its
                // last element.
                paramObjects = runTimeParams;

            }
            catch (Exception ex)
            {
                // Invoke wraps plugin exceptions in TargetInvocationException; unwrapping lets
                // callers see the plugin's own exception. Any other exception that has an inner
                // exception is unwrapped too.
                if (ex.InnerException != null)
                {
                    throw ex.InnerException;
                }
                else
                {
                    throw ex;
                }
            }
            finally
            {
                methodInfo = null;
                externalRunType = null;
                externalObj = null;

            }
        }

        /// <summary>
        /// 调用外部程序，执行具体功能
        /// </summary>
        /// <param name="panSession">用户会话，方便于扩展函数调用Spring配置文件</param>
        /// <param name="procedure">执行的具体类，用于读取具体程序集，构建运行实例（单态或者多态）</param>
        /// <param name="systemParametersValue">常规参数</param>
        /// <param name="paramObjects">执行函数的参数，其中有部分参数是需要返回的</param>
        /// <param name="flag">执行的结果成功或者失败</param>
        /// <param name="message">处理结果描述</param>
        public void RunServerFunction(AlveLix.PanSession panSession, AlveLix.ProcedureData procedure, ref object[] systemParametersValue, ref object[] paramObjects, ref Boolean flag, ref string message)
        {
            // Types start empty and are filled from the argument values further down.
            Type[] parameterTypes = new Type[] { };
            ParameterModifier parameterModifier = new System.Reflection.ParameterModifier();

            // ServiceName is the Spring object name and FunctionName the method to call.
            string objName = procedure.ServiceName;
            string methodName = procedure.FunctionName;

            RunServerFunctionClass runServerFun = new RunServerFunctionClass();
            runServerFun.UserSession = panSession;

            Type externalRunType = null;
            object externalObj = null;
            System.Reflection.MethodInfo methodInfo = null;
            object[] runTimeParams = paramObjects;
            try
            {
                Boolean isSingleton = true;
                PanServerExternalFunction.SyviVo extRuntimeInstance = null;
                // Any failure while fetching the object, its type or its scope, including a null
                // object, is reported as a missing service.
                try
                {
                    externalObj = ServiceObjectFactory.ApplicationContext.GetObject(objName);
                    externalRunType = externalObj.GetType();
                    isSingleton = ServiceObjectFactory.ApplicationContext.IsSingleton(objName);
                }
                catch (Exception)
                {
                    throw new Exception("无法找到服务:" + objName);
                }

                #region Summary
                //Summary: 当服务使用为Request时，则对入口函数参数个数做了优化
                //parameterTypes,runTimeParams,parameterModifier都加了一个参数。
                if (isSingleton)
                {
                    extRuntimeInstance = new PanServerExternalFunction.SyviVo();

                    List<Type> parameterTypesList = new List<Type>();
                    List<Object> runTimeParamsList = new List<object>();
                    // Types are the runtime types of the values, never by-ref types, so only
                    // by-value parameters can match here; a null paramObjects is treated as no
                    // arguments.
                    parameterTypes = paramObjects == null ? new Type[] { } : Type.GetTypeArray(paramObjects);
                    ParameterModifier parameterModifierOne = new System.Reflection.ParameterModifier(parameterTypes.Length + 1);

                    int i = 0;
                    for (; i < parameterTypes.Length; i++)
                    {
                        parameterTypesList.Add(parameterTypes[i]);
                        runTimeParamsList.Add(runTimeParams[i]);
                        // No argument is marked as an output, since nothing here declares one;
                        // only the appended instance is flagged.
                        parameterModifierOne[i] = false;
                    }
                    //此时i为runTimeTypes.Length;
                    parameterTypesList.Add(extRuntimeInstance.GetType());
                    parameterTypes = parameterTypesList.ToArray();
                    runTimeParamsList.Add(extRuntimeInstance);
                    runTimeParams = runTimeParamsList.ToArray();
                    parameterModifierOne[i] = true;
                    parameterModifier = parameterModifierOne;

                    System.Reflection.ParameterModifier[] arrayPM = new System.Reflection.ParameterModifier[] { parameterModifier };
                    methodInfo = externalRunType.GetMethod(methodName, parameterTypes, arrayPM); // 只有这个函数有指定参数类型的递增重载功能
                    // Fallback as in the procedure overload: a SyviVo plugin without the extra
                    // parameter receives the system parameters itself.
                    if (methodInfo == null && externalObj is PanServerExternalFunction.SyviVo)
                    {
                        //插件方法未声明SyviVo参数时，由插件对象自身接收系统参数
                        extRuntimeInstance = (PanServerExternalFunction.SyviVo)externalObj;
                        extRuntimeInstance.Message = ""; //单例插件对象每次运行前清除上次的消息，同每次新建的SyviVo
                        runTimeParams = paramObjects;
                        // The retry matches only the caller's argument types, with no extra
                        // argument and no modifiers.
                        methodInfo = externalRunType.GetMethod(methodName, Type.GetTypeArray(paramObjects));
                    }
                    extRuntimeInstance.InitializeSystemParameterObj(systemParametersValue, runServerFun);
                }
                else
                {
                    List<Type> parameterTypesList = new List<Type>();
                    // paramObjects must be non-null here and must not contain null elements,
                    // because GetType is called on each one.
                    for (int m = 0; m < paramObjects.Length; m++)
                    {
                        parameterTypesList.Add(paramObjects[m].GetType());
                    }
                    parameterTypes = parameterTypesList.ToArray();

                    System.Reflection.ParameterModifier[] arrayPM = new System.Reflection.ParameterModifier[] { parameterModifier };
                    // The modifier here is the default empty one, so matching relies on the value
                    // types alone.
                    methodInfo = externalRunType.GetMethod(methodName, parameterTypes, arrayPM); // 无return的可能
                    if (methodInfo == null)
                    {
                        throw new Exception("无法找到方法" + methodName);
                    }
                    // The initialization method is called by reflection before the target runs, so
                    // the target can read the system parameters.
                    externalRunType.GetMethod(ExternalIntializeObjFunction).Invoke(externalObj,
                      new object[] { systemParametersValue, runServerFun });
                }
                #endregion

                CheckMethod(methodInfo);
                // Unboxing to Boolean relies on CheckMethod having accepted the return type.
                flag = (Boolean)methodInfo.Invoke(externalObj, runTimeParams);
                if (!isSingleton)
                {
                    message = ((PanMessageClass)externalObj).Message;
                }
                else
                {
                    message = ((PanMessageClass)extRuntimeInstance).Message;
                }
                // Returns the full argument array, including the appended instance in the
                // singleton path, after Invoke has written back any by-ref values.
                paramObjects = runTimeParams;    
            }
            catch (Exception ex)
            {
                // Unwraps as the procedure overload does, so callers get the plugin's own
                // exception.
                if(ex.InnerException!=null){
                    throw ex.InnerException;
                }else{
                    throw ex;
                }
            }
            finally
            {
                methodInfo = null;
                externalRunType = null;
                externalObj = null;
            }
        }

        /// <summary>
        /// 调用外部程序，执行具体功能
        /// </summary>
        /// <param name="panSession">用户会话，方便于扩展函数调用Spring配置文件</param>
        /// <param name="procedure">执行的具体类，用于读取具体程序集，构建运行实例（单态或者多态）</param>
        /// <param name="pm">对应每类参数是否为输出参数，多态时重载函数需要此参数才能自动匹配相应的参数</param>
        /// <param name="runTimeTypes">执行函数的参数类型，多态时重载函数需要此参数才能自动匹配相应的参数</param>
        /// <param name="systemParametersValue">常规参数</param>
        /// <param name="paramObjects">执行函数的参数，其中有部分参数是需要返回的</param>
        /// <param name="flag">执行的结果成功或者失败</param>
        /// <param name="message">处理结果描述</param>
        public void RunServerFunction(AlveLix.PanSession panSession, SelvaNo.Base.PanProcedure procedure, ref System.Reflection.ParameterModifier pm, ref Type[] runTimeTypes, ref string[] systemParametersValue, ref object[] paramObjects, ref Boolean flag, ref string message)
        {
            // Variant whose system parameters are strings; it uses InitializeSystemParameter
            // instead of the Obj form.
            string objName = procedure.ExternalFunction.ClassName;
            string methodName = procedure.ExternalFunction.FunctionName;

            RunServerFunctionClass runServerFun = new RunServerFunctionClass();
            runServerFun.UserSession = panSession;

            Type externalRunType = null;
            object externalObj = null;
            System.Reflection.MethodInfo methodInfo = null;
            object[] runTimeParams = paramObjects;
            try
            {
                Boolean isSingleton = true;
                PanServerExternalFunction.SyviVo extRuntimeInstance = null;
                externalObj = ServiceObjectFactory.ApplicationContext.GetObject(objName);
                if (externalObj == null)
                {
                    throw new Exception("无法找到服务:" + objName);
                }
                externalRunType = externalObj.GetType();
                isSingleton = ServiceObjectFactory.ApplicationContext.IsSingleton(objName);

                #region Summary
                //Summary: 当服务使用为Request时，则对入口函数参数个数做了优化
                //parameterTypes,runTimeParams,parameterModifier都加了一个参数。
                if (isSingleton)
                {
                    extRuntimeInstance = new PanServerExternalFunction.SyviVo();

                    List<Type> parameterTypesList = new List<Type>();
                    List<Object> runTimeParamsList = new List<object>();
                    // One extra modifier slot is reserved for the appended instance, as in the
                    // object[] variant.
                    ParameterModifier parameterModifierOne = new System.Reflection.ParameterModifier(runTimeTypes.Length + 1);

                    int i = 0;
                    for (; i < runTimeTypes.Length; i++)
                    {
                        parameterTypesList.Add(runTimeTypes[i]);
                        runTimeParamsList.Add(runTimeParams[i]);
                        parameterModifierOne[i] = pm[i];
                    }
                    //此时i为runTimeTypes.Length;
                    parameterTypesList.Add(extRuntimeInstance.GetType().MakeByRefType());//因为是引用类型，所以要加上。
                    // Here the appended SyviVo type is by-ref, so the target must declare that
                    // last parameter as ref or out to match.
                    runTimeTypes = parameterTypesList.ToArray();
                    runTimeParamsList.Add(extRuntimeInstance);
                    runTimeParams = runTimeParamsList.ToArray();
                    parameterModifierOne[i] = true;
                    pm = parameterModifierOne;

                    System.Reflection.ParameterModifier[] arrayPM = new System.Reflection.ParameterModifier[] { pm };
                    // Unlike the object[] variants, this path has no fallback to a plugin that
                    // derives from SyviVo.
                    methodInfo = externalRunType.GetMethod(methodName, runTimeTypes, arrayPM); // 只有这个函数有指定参数类型的递增重载功能

                    // Uses the string-array initializer, matching the systemParametersValue type
                    // of this overload.
                    extRuntimeInstance.InitializeSystemParameter(systemParametersValue, runServerFun);
                }
                else
                {
                    System.Reflection.ParameterModifier[] arrayPM = new System.Reflection.ParameterModifier[] { pm };
                    methodInfo = externalRunType.GetMethod(methodName, runTimeTypes, arrayPM); // 无return的可能
                    if (methodInfo == null)
                    {
                        throw new Exception("无法找到方法" + methodName);
                    }
                    // The non-singleton object must expose a public InitializeSystemParameter
                    // taking the string array and the RunServerFunctionClass.
                    externalRunType.GetMethod(ExternalIntializeFunction).Invoke(externalObj, new object[] { systemParametersValue, runServerFun });
                }
                #endregion

                this.CheckMethod(methodInfo);
                // Invoke writes by-ref arguments, the appended instance included, back into
                // runTimeParams.
                flag = (Boolean)methodInfo.Invoke(externalObj, runTimeParams);

                if (!isSingleton)
                {
                    message = ((PanMessageClass)externalObj).Message;
                }
                else
                {
                    message = ((PanMessageClass)extRuntimeInstance).Message;
                }

                // The caller receives the argument array with any written-back outputs.
                paramObjects = runTimeParams;
            }
            catch (Exception ex)
            {
                // Unwrapping as in the other invokers.
                if (ex.InnerException != null)
                {
                    throw ex.InnerException;
                }
                else
                {
                    throw ex;
                }
            }
            finally
            {
                methodInfo = null;
                externalRunType = null;
                externalObj = null;
            }
        }

        /// <summary>
        /// Runs the trigger method named by CardTrigger for a card, if one is registered. An
        /// unregistered trigger counts as success.
        /// </summary>
        public void RunCardTrigger(AlveLix.PanSession panSession, string CardTrigger, string CardName, decimal RecordId, AbstractDomainObject obj, ref Boolean flag, ref string message)
        {
            // The key joins card and trigger names with no separator; for example card "Order" and
            // trigger "BeforeSave" give "OrderBeforeSave".
            if (!AlveLix.PanEnvironment.CardTrigger.ContainsKey(CardName + CardTrigger))
            {
                // Without a registered trigger, message is left as the caller passed it.
                flag = true;
            }
            else
            {
                // 调用外部程序
                string objName = AlveLix.PanEnvironment.CardTrigger[CardName + CardTrigger];
                // An empty registration value means the Spring object is named after the card
                // itself.
                if (objName == "")
                    objName = CardName;
                // The trigger name doubles as the method name on the fetched object.
                string methodName = CardTrigger;
                // Same slot layout as RunServerFunction; slots with no meaning for a trigger get
                // null, and checkDocId gets -1.
                object[] systemParametersValue = new object[15];
                systemParametersValue[0] = panSession.User;
                systemParametersValue[1] = panSession.UserID;
                systemParametersValue[2] = panSession.UserName;
                systemParametersValue[3] = panSession.RoleCode;
                systemParametersValue[4] = panSession.RoleID;
                systemParametersValue[5] = panSession.RoleName;
                systemParametersValue[6] = CardName;
                systemParametersValue[7] = null;
                systemParametersValue[8] = RecordId;
                systemParametersValue[9] = null;
                systemParametersValue[10] = null;
                systemParametersValue[11] = -1;
                systemParametersValue[13] = obj;
                systemParametersValue[14] = "";

                Type externalRunType = null;
                object externalObj = null;
                System.Reflection.MethodInfo methodInfo = null;
                Type[] parameterTypes = new Type[] { };
                object[] runTimeParams = null;
                ParameterModifier parameterModifier=new ParameterModifier();
                RunServerFunctionClass runServerFun = new RunServerFunctionClass();
                runServerFun.UserSession = panSession;
                PanServerExternalFunction.SyviVo extRuntimeInstance = null;
                // These lookups sit outside any try, so a missing object throws directly, without
                // the inner-exception unwrapping used below.
                externalObj = ServiceObjectFactory.ApplicationContext.GetObject(objName);
                externalRunType = externalObj.GetType();
                Boolean isSingleton = ServiceObjectFactory.ApplicationContext.IsSingleton(objName);
                // Singleton triggers take the per-call instance as their only argument; other
                // triggers take no arguments.
                if (isSingleton)
                {
                    extRuntimeInstance = new PanServerExternalFunction.SyviVo();
                    // In this path initialization happens before method lookup, since the instance
                    // is the only argument.
                    extRuntimeInstance.InitializeSystemParameterObj(systemParametersValue, runServerFun);
                    parameterTypes = new Type[1];
                    // The sole parameter must be declared ref or out, because the lookup type is
                    // by-ref.
                    parameterTypes[0] = extRuntimeInstance.GetType().MakeByRefType();
                    runTimeParams = new object[1];
                    runTimeParams[0] = extRuntimeInstance;
                    parameterModifier = new System.Reflection.ParameterModifier(1);
                    parameterModifier[0] = false;
                    System.Reflection.ParameterModifier[] arrayPM = new System.Reflection.ParameterModifier[] { parameterModifier };
                    methodInfo = externalRunType.GetMethod(methodName, parameterTypes, arrayPM);
                }
                else
                {
                    // Non-singleton trigger objects are initialized directly and must have a
                    // parameterless trigger method.
                    externalRunType.GetMethod(ExternalIntializeObjFunction).Invoke(externalObj, new object[] { systemParametersValue, runServerFun });
                    System.Reflection.ParameterModifier[] arrayPM = new System.Reflection.ParameterModifier[] { parameterModifier };
                    methodInfo = externalRunType.GetMethod(methodName, parameterTypes, arrayPM);
                }
                // Both branches share this not-found check; it is thrown outside the try, so it is
                // not unwrapped.
                if (methodInfo == null)
                {
                    throw new Exception("无法找到方法" + methodName);
                }
                try
                {
                    CheckMethod(methodInfo);
                    // runTimeParams is null in the non-singleton case, which matches a
                    // parameterless method.
                    flag = (Boolean)methodInfo.Invoke(externalObj, runTimeParams);

                    if (isSingleton)
                    {
                        message = ((PanMessageClass)extRuntimeInstance).Message;
                    }
                    else
                    {
                        message = ((PanMessageClass)externalObj).Message;
                    }
                }
                catch (Exception ex)
                {
                    // Unwraps the reflection wrapper so callers see the trigger's own exception.
                    if (ex.InnerException != null)
                    {
                        throw ex.InnerException;
                    }
                    else
                    {
                        throw ex;
                    }
                }
                finally
                {
                    methodInfo = null;
                    externalRunType = null;
                    externalObj = null;
                }
            }
        }
    }
}
