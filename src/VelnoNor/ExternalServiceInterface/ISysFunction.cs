using System;
using System.Collections.Generic;
using PanSchemaSimpleExpression;
using AlveLix;

namespace VelnoNor.ExternalServiceInterface
{
    /// <summary>
    /// 系统相关的服务
    /// </summary>
    public interface SystemFunctionInterface
    {
        /// <summary>
        /// 从服务器端运行表达式。当前用户上下文会遗传到表达式内
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="parameters"></param>
        /// <param name="fieldToValues"></param>
        /// <param name="runType"></param>
        /// <param name="resultValue"></param>
        /// <param name="resultType"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        bool RunServerExpression(string expression,
                                 ExpressionRunParameterCollection parameters, FieldToValueCollection fieldToValues,
                                 PanExpressionRunType runType,
                                 ref Object resultValue, ref PanExpressionValueType resultType, ref string message);
        /// <summary>
        /// 启用/停用服务器任务 
        /// </summary>
        /// <param name="taskId">任务ID</param>
        /// <param name="enable">是否启用</param>
        /// <returns></returns>
        bool EnableTask(decimal taskId, bool enable);

        PanDataBaseType DBType { get; }
        /// <summary>
        /// 根据任务ID查询任务
        /// 注意：只有执行服务器端（C#）任务才可以使用任务功能
        /// </summary>
        /// <param name="taskId"></param>
        /// <returns></returns>
        ITaskInfo GetTask(string taskId);
        /// <summary>
        /// Adds a task ID to the basic overload; as with the other overloads, the three ref results
        /// must be initialised before the call.
        /// </summary>
        bool RunServerExpression(string expression,
                                 ExpressionRunParameterCollection parameters, FieldToValueCollection fieldToValues,
                                 PanExpressionRunType runType, string taskId,
                                 ref Object resultValue, ref PanExpressionValueType resultType, ref string message);

        /// <summary>
        /// 执行表达式
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="parameters"></param>
        /// <param name="fieldToValuesList"></param>
        /// <param name="runType"></param>
        /// <param name="resultValue"></param>
        /// <param name="resultType"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        bool RunServerExpression(string expression,
                                 ExpressionRunParameterCollection parameters, List<FieldToValueCollection> fieldToValuesList,
                                 PanExpressionRunType runType,
                                 ref Object resultValue, ref PanExpressionValueType resultType, ref string message);

        /// <summary>
        /// 从服务器端运行程序，相当于在流程图执行过程中运行可执行程序
        /// </summary>
        /// <param name="executiveName"></param>
        /// <param name="cardName"></param>
        /// <param name="recordId"></param>
        /// <param name="docType"></param>
        /// <param name="checkDocId"></param>
        /// <param name="paramObjects"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        bool RunExecutive(string executiveName,
                          string cardName, decimal recordId, string docType, decimal checkDocId,
                          ref Object[] paramObjects,
                          ref string message);

        /// <summary>
        /// 执行表达式
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="parameters"></param>
        /// <param name="fieldToValues"></param>
        /// <param name="runType"></param>
        /// <param name="taskId"></param>
        /// <param name="docType"></param>
        /// <param name="cardName"></param>
        /// <param name="recordId"></param>
        /// <param name="checkDocId"></param>
        /// <param name="resultValue"></param>
        /// <param name="resultType"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        bool RunServerExpression(string expression,
                                 ExpressionRunParameterCollection parameters, FieldToValueCollection fieldToValues,
                                 PanExpressionRunType runType, string taskId, string docType, string cardName, decimal recordId, decimal checkDocId,
                                 ref Object resultValue, ref PanExpressionValueType resultType, ref string message);

        /// <summary>
        /// 执行executive
        /// </summary>
        /// <param name="executiveName"></param>
        /// <param name="inParamObjects"></param>
        /// <param name="outParamObjects"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        bool RunExecutive(string executiveName,
                          ref Object[] inParamObjects,
                          ref Object[] outParamObjects,
                          ref string message);

        /// <summary>
        /// 验证CA
        /// </summary>
        /// <param name="indata">待签名原文</param>
        /// <param name="retVal">签名返回值</param>
        /// <param name="certinfo">证书签名信息</param>
        bool CheckCA(string indata, string retVal, string certinfo, bool ismobile);


        /// <summary>
        /// Returns only success or failure; no message is reported back.
        /// </summary>
        bool BeginServerTask();

        /// <summary>
        /// Takes the old password as well as the new one; the result reports success only as a
        /// bool.
        /// </summary>
        bool ChangePassword(string oldPwd, string newPwd);

        /// <summary>
        /// Takes an XML string and returns a string result; SaveFunctionPurview has the same shape.
        /// </summary>
        string SaveOperationPurview(string psXML);

        /// <summary>
        /// The role ID is passed as a string, and the result is a single string rather than a list.
        /// </summary>
        string GetAllChildRole(string roleid);

        /// <summary>
        /// Looks up by user code, not by user ID.
        /// </summary>
        System.Collections.Specialized.StringCollection GetOrg(string usercode);

        string SaveFunctionPurview(string psXML);

    }

}
