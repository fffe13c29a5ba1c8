/*
 * Exposes server-side services (components, expressions, scheduled tasks, permissions, CA checks
 * and workflow) to external callers as thin wrappers over the stubs held by the
 * RunServerFunctionClass passed to each constructor, always adding the caller's session where the
 * stub takes one. SystemFunctionClass runs components and expressions; for each expression call it
 * builds a new PanServerRunExpression. That evaluator gets the run context from its constructor:
 * the task ID and, optionally, the document type, card, record and check document. It turns that
 * context into a fixed-position array of system parameters and hands the array to each expression
 * object it initializes. WorkFlow forwards workflow operations to the workflow service. For a few
 * operations it wraps the call in a transaction, reads the database directly or works on local
 * files and directories.
 */
namespace VelnoNor.ExternalService
{
  using System;
  using System.Collections.Generic;
  using VelnoNor.ExternalServiceInterface;
  using System.IO;
  using System.Collections.Specialized;
  using AlveLix;
  using AlveLix.DBOperation;
  using VelnoNor.Service;
  using System.Data;
  using System.Xml;
  using PanSchemaSimpleExpression;
  using VelnoNor.Server;
  using VelnoNor.FileManipuLation;
  using System.Data.SqlClient;

  /// <summary>
  /// 内部系统函数接口类
  /// </summary>
  public class SystemFunctionClass : ExternalServiceBase, SystemFunctionInterface
  {

    /// <summary>
    /// Any dialect other than SqlServer is reported as Oracle, so a SqlServer setting gives
    /// SqlServer and every other value gives Oracle.
    /// </summary>
    public PanDataBaseType DBType
    {
      get
      {
        switch (VelnoNor.Utils.ParamUtil.getDbDialect().ServiceDBType)
        {
          case PanDataBaseType.SqlServer:
            return PanDataBaseType.SqlServer;
          case PanDataBaseType.Oracle:
            return PanDataBaseType.Oracle;
          default:
            return PanDataBaseType.Oracle;
        }
      }
    }

    public SystemFunctionClass(VelnoNor.Service.RunServerFunctionClass serverFunctionObject)
      : base(serverFunctionObject)
    {

    }

    #region SystemFunctionInterface 成员
    /// <summary>
    /// 运行某个服务器端的构件，用于处理某个单据，用到构件对应的内嵌变量PV,RV。先比较执行构件名称，在比较卡片、主键，如果都相同，执行一次；
    /// 否则，按卡片打开，按行打开，执行多次。
    /// </summary>
    /// <param name="executiveName">构件名称</param>
    /// <param name="cardName">卡片名称</param>
    /// <param name="recordId">当前记录主键，默认为-1</param>
    /// <param name="docType">单据类型，默认为空字符串</param>
    /// <param name="checkDocId">单据ID，默认为-1</param>
    /// <param name="paramObjects">用户自定义参数</param>
    /// <param name="message">弹出的提示消息，如果没有则填写空</param>
    /// <returns>成功返回1，否则返回0</returns>
    public bool RunExecutive(string executiveName, string cardName, decimal recordId, string docType,
      decimal checkDocId,
      ref object[] paramObjects, ref string message)
    {
      // Stays false unless the server call sets it through the ref argument, so the method returns
      // false when the component does not report success.
      bool flag = false;

      // No selected rows, current row or domain object are passed, so the component works only
      // from the card name, record ID, document type and check document ID.
      ServerFunctionObject.panserviceStub.RunServerFunction(this.UserSession, executiveName, cardName, null,
        recordId, null, docType, checkDocId, null,
        ref paramObjects, ref flag, ref message);

      return flag;
    }

    /// <summary>
    /// 运行某个服务器端的构件，用于处理某个单据，用到构件对应的内嵌变量PV,RV。（无记录执行，用执行不涉及数据库的操作）
    /// </summary>
    /// <param name="executiveName">构件名称</param>
    /// <param name="inParamObjects">输入参数</param>
    /// <param name="outParamObjects">输出参数</param>
    /// <param name="message">弹出的提示消息，如果没有则填写空</param>
    /// <returns>成功返回1，否则返回0</returns>
    public bool RunExecutive(string executiveName, ref object[] inParamObjects, ref object[] outParamObjects, ref string message)
    {
      bool flag = false;

      //将输入输出参数放在同一个数组
      int inParamLength = inParamObjects.Length;
      // Both arrays must be non-null because their Length is read, and the two lengths fix where
      // the outputs start after the server call.
      int outParamLength = outParamObjects.Length;

      // The inputs come first and the outputs follow, so with 2 inputs and 3 outputs the combined
      // array has 5 slots and the outputs occupy indexes 2 to 4.
      object[] paramObjects = new object[inParamLength + outParamLength];
      int index = 0;
      foreach (object objIn in inParamObjects)
      {
        paramObjects[index] = objIn;
        index++;
      }

      foreach (object objOut in outParamObjects)
      {
        paramObjects[index] = objOut;
        index++;
      }

      // This overload has no record context, so it passes an empty card and document type and zero
      // for the record and check document IDs.
      ServerFunctionObject.panserviceStub.RunServerFunction(this.UserSession, executiveName, "", null,
        decimal.Zero, null, "", decimal.Zero, null,
        ref paramObjects, ref flag, ref message);

      //截取后半部分输出
      index = 0;
      // The slots after the inputs are copied back into the caller's own outParamObjects array,
      // element by element, so the caller reads the component's outputs in their original order.
      for (int i = inParamLength; i < paramObjects.Length; i++)
      {
        outParamObjects[index] = paramObjects[i];
        index++;
      }

      return flag;
    }

    /// <summary>
    /// 执行服务器端的表达式，由表达式通用类完成计算。此表达式无记录数据时，执行时fieldToValues设为null
    /// </summary>
    /// <param name="expression">服务器端要执行的表达式</param>
    /// <param name="parameters">表达式参数</param>
    /// <param name="fieldToValues">表达式需要的卡片上字段的值集合，无此值时可直接给null</param>
    /// <param name="runType">执行类型，对单值还是集合值进行执行</param>
    /// <param name="resultValue">返回的表达式的计算结果</param>
    /// <param name="resultType">返回的表达式计算结果类型</param>
    /// <param name="message">发生异常时错误的信息</param>
    /// <returns>成功返回true，否则返回false</returns>
    public bool RunServerExpression(string expression, ExpressionRunParameterCollection parameters,
      FieldToValueCollection fieldToValues,
      PanExpressionRunType runType, ref object resultValue, ref PanExpressionValueType resultType,
      ref string message)
    {
      // A new evaluator is built for each call with an empty task ID and no document context, so
      // its card, record and check document slots keep their defaults.
      PanServerRunExpression panServerRunExpression = new PanServerRunExpression(ServerFunctionObject, "");
      return
        panServerRunExpression.RunClientServerExpression(expression, parameters, fieldToValues, runType,
          ref resultValue, ref resultType, ref message);
    }

    /// <summary>
    /// 执行服务器端的表达式，由表达式通用类完成计算。此表达式有记录数据，但又是记录表达式时，执行时fieldsToValues设为无记录数据时的新默认值
    /// </summary>
    /// <param name="expression">服务器端要执行的表达式</param>
    /// <param name="parameters">表达式参数</param>
    /// <param name="fieldToValuesList">表达式需要的卡片上字段的值集合，无此值时可直接给null</param>
    /// <param name="runType">执行类型，对单值还是集合值进行执行</param>
    /// <param name="resultValue">返回的表达式的计算结果</param>
    /// <param name="resultType">返回的表达式计算结果类型</param>
    /// <param name="message">发生异常时错误的信息</param>
    /// <returns>成功返回true，否则返回false</returns>
    public bool RunServerExpression(string expression, ExpressionRunParameterCollection parameters,
      List<FieldToValueCollection> fieldToValuesList,
      PanExpressionRunType runType, ref object resultValue, ref PanExpressionValueType resultType,
      ref string message)
    {
      // This overload passes a list of field-value collections instead of a single collection;
      // otherwise the evaluator is set up the same way as in the single-collection overload.
      PanServerRunExpression panServerRunExpression = new PanServerRunExpression(ServerFunctionObject, "");
      return
        panServerRunExpression.RunClientServerExpression(expression, parameters, fieldToValuesList, runType,
          ref resultValue, ref resultType, ref message);
    }

    /// <summary>
    /// 执行服务器端的表达式, 服务器任务，主要提供给SCHEDULE时执行服务器表达式。
    /// </summary>
    /// <param name="expression">服务器端要执行的表达式</param>
    /// <param name="parameters">表达式参数</param>
    /// <param name="fieldToValues">表达式需要的卡片上字段的值集合，无此值时可直接给null</param>
    /// <param name="runType">执行类型，对单值还是集合值进行执行</param>
    /// <param name="taskId">服务器任务ID</param>
    /// <param name="resultValue">返回的表达式的计算结果</param>
    /// <param name="resultType">返回的表达式计算结果类型</param>
    /// <param name="message">发生异常时错误的信息</param>
    /// <returns>成功返回true，否则返回false</returns>
    public bool RunServerExpression(string expression, ExpressionRunParameterCollection parameters,
      FieldToValueCollection fieldToValues, PanExpressionRunType runType, string taskId, ref object resultValue,
      ref PanExpressionValueType resultType, ref string message)
    {
      // The task ID becomes the last system parameter of the evaluator, so expressions run by a
      // scheduled task can read which task is running them.
      PanServerRunExpression panServerRunExpression = new PanServerRunExpression(ServerFunctionObject, taskId);

      return
        panServerRunExpression.RunClientServerExpression(expression, parameters, fieldToValues, runType,
          ref resultValue,
          ref resultType, ref message);
    }

    /// <summary>
    /// 执行服务器端的表达式, 服务器任务，主要提供给SCHEDULE时执行服务器表达式。	
    /// </summary>
    /// <param name="expression">服务器端要执行的表达式</param>
    /// <param name="parameters">表达式参数</param>
    /// <param name="fieldToValues">表达式需要的卡片上字段的值集合，无此值时可直接给null</param>
    /// <param name="runType">执行类型，对单值还是集合值进行执行</param>
    /// <param name="taskId">服务器任务ID</param>
    /// <param name="docType">单据类型</param>
    /// <param name="cardName">卡片(DO対象)名称</param>
    /// <param name="recordId">PrimaryKey</param>
    /// <param name="checkDocId">单据ID</param>
    /// <param name="resultValue">返回的表达式的计算结果</param>
    /// <param name="resultType">返回的表达式计算结果类型</param>
    /// <param name="message">发生异常时错误的信息</param>
    /// <returns>成功返回true，否则返回false</returns>
    public bool RunServerExpression(string expression, ExpressionRunParameterCollection parameters,
      FieldToValueCollection fieldToValues, PanExpressionRunType runType, string taskId, string docType,
      string cardName, decimal recordId, decimal checkDocId, ref object resultValue,
      ref PanExpressionValueType resultType, ref string message)
    {
      // The document context given here replaces the evaluator's defaults, so the card, record,
      // document type and check document slots of the system parameters carry these values.
      PanServerRunExpression panServerRunExpression = new PanServerRunExpression(
        ServerFunctionObject, taskId, docType, cardName, recordId, checkDocId);

      return
        panServerRunExpression.RunClientServerExpression(expression, parameters, fieldToValues, runType,
          ref resultValue,
          ref resultType, ref message);
    }

    #region CA验证
    /// <summary>
    /// CA
    /// </summary>
    /// <param name="indata"></param>
    /// <param name="retVal"></param>
    /// <param name="certinfo"></param>
    public bool CheckCA(string indata, string retVal, string certinfo, bool ismobile)
    {

      // The CA data, return value, certificate info and mobile flag go to the service stub
      // unchanged, and its result is returned.
      return ServerFunctionObject.serviceStub.CheckCA(indata, retVal,certinfo, ismobile);
    }
    #endregion

    #endregion

    #region ServerTask Manager 服务器定时任务，工作流外部调用

    /// <summary>
    /// Static, so one task manager is shared by every SystemFunctionClass instance in the process.
    /// </summary>
    private static ITaskManager _PanTaskManager;

    public static ITaskManager PanTaskManager
    {
      get
      {
        // The manager is created from the service factory on first access and reused on every
        // later access.
        if (_PanTaskManager == null)
        {
          _PanTaskManager = ServiceObjectFactory.GetTaskManagerService();
        }
        return _PanTaskManager;
      }
    } // PanTaskManager

    #region SystemFunctionInterface 成员

    public bool EnableTask(decimal taskId, bool enable)
    {
      // Enabling or disabling passes the caller's session, while GetTask and BeginServerTask call
      // the manager without one.
      return PanTaskManager.EnableTask(this.UserSession, taskId, enable);
    }

    public ITaskInfo GetTask(string taskId)
    {
      return PanTaskManager.GetTask(taskId);
    } // GetTask

    // 启动服务器任务进程
    public bool BeginServerTask()
    {
      // Starts the tasks that the task manager holds as enabled and returns its result.
      return PanTaskManager.ExectueTasks();
    } // BeginServerTask

    #endregion

    #region SystemFunctionInterface 成员


    public bool ChangePassword(string oldPwd, string newPwd)
    {
      return ServerFunctionObject.authorityStub.ChangePassword(this.UserSession, oldPwd, newPwd) ;
    }

    /// <summary>
    /// 保存角色的菜单,psXML记录角色对菜单的操作信息 保存角色的操作权限 系统管理
    /// </summary>
    /// <param name="psXML"></param>
    /// <returns></returns>
    public string SaveOperationPurview(string psXML)
    {
      return ServerFunctionObject.sysFuncStub.SaveOperationPurview(this.UserSession, psXML);
    }

    /// <summary>
    /// Gets the ALL child role.
    /// </summary>
    /// <param name="roleid">The roleid.</param>
    /// <returns></returns>
    public string GetAllChildRole(string roleid)
    {
      return ServerFunctionObject.sysFuncStub.GetAllChildRole(this.UserSession, roleid);
    }

    /// <summary>
    /// 返回当前用户所在的机构ID集合
    /// </summary>
    /// <param name="usercode">The usercode.</param>
    /// <returns></returns>
    public StringCollection GetOrg(string usercode)
    {
      // Returns the organization IDs of the given user code as the service stub reports them.
      return ServerFunctionObject.panserviceStub.GetOrg(this.UserSession, usercode);
    } // GetOrg

    public string SaveFunctionPurview(string psXML)
    {
      return ServerFunctionObject.sysFuncStub.SaveFunctionPurview(this.UserSession, psXML);
    } // SaveFunctionPurview
        
    #endregion

    #endregion
  } // class SystemFunctionClass

  /// <summary>
  /// 用于服务器端运行的表达式运行类，该类继承RunExpression类，由表达式内部调用，实现该表达式的设置、查询、更新、函数脚本运行，以及服务器端默认值，显示值等
  /// </summary>
  public class PanServerRunExpression : RunExpression
  {
    #region private member variables

    /// <summary>
    /// Set by both constructors; it fills the last system parameter.
    /// </summary>
    private string _TaskId = null;

    private RunServerFunctionClass _RunServerFunction = null;

    private string _DocType = "";

    private string _CardName = "";

    /// <summary>
    /// Stays -1 when the two-argument constructor is used, so the record slot of the system
    /// parameters reads "-1".
    /// </summary>
    private decimal _RecordId = decimal.MinusOne;

    /// <summary>
    /// Stays -1 unless a document context is given, like the record ID.
    /// </summary>
    private decimal _CheckDocId = decimal.MinusOne;

    #endregion

    #region constructor

    /// <summary>用于当前单据的表达式运行类
    /// 
    /// </summary>
    /// <param name="runServerFunction">RunServerFunction对象</param>
    /// <param name="taskId">由服务器Schedule进行调用</param>
    public PanServerRunExpression(RunServerFunctionClass runServerFunction, string taskId)
    {
      // Only the runner and task ID are set here, so the document type and card name stay empty.
      _RunServerFunction = runServerFunction;
      _TaskId = taskId;
    }

    #endregion
    /// <summary>
    /// 用于指定工作流表达式运行类
    /// </summary>
    /// <param name="runServerFunction">RunServerFunction对象</param>
    /// <param name="taskId">服务器任务ID</param>
    /// <param name="docType">单据类型</param>
    /// <param name="cardName">卡片名称</param>
    /// <param name="recordId">卡片主键</param>
    /// <param name="checkDocId">过程单主键</param>
    public PanServerRunExpression(RunServerFunctionClass runServerFunction, string taskId, string docType,
      string cardName, decimal recordId, decimal checkDocId)
    {
      _RunServerFunction = runServerFunction;
      _TaskId = taskId;
      _DocType = docType;
      _CardName = cardName;
      _RecordId = recordId;
      _CheckDocId = checkDocId;
    }

    /// <summary>ExpressionKeyWords.TaskId的值，在服务器Schedule执行的时候才有 
    /// 
    ///</summary>
    private String TaskId
    {
      get { return _TaskId; }
    }

    #region Internal Calling Functions

    private VelnoNor.Service.RunServerFunctionClass RunServerFunction
    {
      get { return _RunServerFunction; }
    }

    #endregion

    #region implement for all abstract methods of RunExpression class.

    /// <summary> 对外部继承类类实现方法都必须先调用调用父类方法，当类实现InitializeSystemParameter方法时，初始化制定系统变量，
    /// 并根据泛型对象，调用其InitializeExternalObject方法，生成对应的表达式中对象的子表达式对象。
    /// 
    /// </summary>
    /// <param name="obj"></param>
    protected override void InitializeObject(object obj)
    {
      // call InitializeSystemParameter on the object first, if it defines one.
      Type t = obj.GetType();

      // Looks the method up by name through reflection, so any expression object with a public
      // method of this name receives the system parameters; objects without one skip this step.
      System.Reflection.MethodInfo methodInfo = t.GetMethod("InitializeSystemParameter");

      if (methodInfo != null)
      {
        string[] systemParameters = this.GetSystemParameters();
        // The method is invoked with two arguments, the system-parameter array and the server
        // function runner, so its signature must accept them in that order.
        methodInfo.Invoke(obj, new object[] { systemParameters, RunServerFunction });
      }

      // Runs after the system parameters are passed, so the object already holds them when the
      // base class initializes it.
      base.InitializeObject(obj);

    } // InitializeObject

    /// <summary>获取系统变量
    /// 
    /// </summary>
    /// <returns></returns>
    private string[] GetSystemParameters()
    {
      // 取用户信息
      int idx = 0;
      // Fifteen slots: six for the user and role, six for the card and document, two that are left
      // null, and one for the task ID.
      int systemParameterCount = 15;

      string[] rtnSystemParameters = new string[systemParameterCount];

      // Slots 0 to 5 hold the user code, user ID, user name, role code, role ID and role name from
      // the runner's session, in that order.
      rtnSystemParameters[idx++] = RunServerFunction.UserSession.User;
      rtnSystemParameters[idx++] = RunServerFunction.UserSession.UserID.ToString();
      rtnSystemParameters[idx++] = RunServerFunction.UserSession.UserName;
      rtnSystemParameters[idx++] = RunServerFunction.UserSession.RoleCode;
      rtnSystemParameters[idx++] = RunServerFunction.UserSession.RoleID.ToString();
      rtnSystemParameters[idx++] = RunServerFunction.UserSession.RoleName;

      // Slots 6 to 11 hold the card name, an empty table name, the record ID, an empty master ID,
      // the document type and the check document ID; each value is known only by its position.
      rtnSystemParameters[idx++] = CardName;
      rtnSystemParameters[idx++] = ""; // ddtableName
      rtnSystemParameters[idx++] = RecordId.ToString();
      rtnSystemParameters[idx++] = ""; // masterID
      rtnSystemParameters[idx++] = DocType;
      rtnSystemParameters[idx++] = CheckDocId.ToString();

      // Slots 12 and 13 are skipped and stay null; advancing the index keeps the task ID at slot
      // 14.
      idx++; //CheckID;
      idx++; //CheckFactor;
      rtnSystemParameters[idx++] = TaskId; //TaskId;

      return rtnSystemParameters;
    }

    #endregion

    #region public properties

    /// <summary>工作流状单据状态使用
    /// 
    /// </summary>
    public string DocType
    {
      get { return _DocType; }
      set { _DocType = value; }
    }

    /// <summary>工作流状单据状态使用
    /// 
    /// </summary>
    public string CardName
    {
      get { return _CardName; }
      set { _CardName = value; }
    }

    /// <summary>工作流状单据状态使用
    /// 
    /// </summary>
    public decimal RecordId
    {
      get
      {
        return _RecordId;
      }
      set { _RecordId = value; }
    }

    /// <summary>工作流状单据状态使用
    /// 
    /// </summary>
    public decimal CheckDocId
    {
      get { return _CheckDocId; }
      set { _CheckDocId = value; }
    }

    #endregion
  }

  /// <summary>
  /// WorkFlow 生成工作流外部服务调用类
  /// </summary>
  public class WorkFlow : ExternalServiceBase, WorkFlowInterface, ServiceBaseInterface
  {

    public WorkFlow(VelnoNor.Service.RunServerFunctionClass serverFunctionObject)
      : base(serverFunctionObject)
    {

    }

    /// <summary>
    /// 导入正式工工作流（不建关联）
    /// </summary>
    /// <param name="workFlowDescriptionXmlFilePath">工作流描述文件XML路径</param>
    /// <returns></returns>
    public bool UpdateWorkFlow(string workFlowDescriptionXmlFilePath)
    {
      XmlDocument doc = new XmlDocument();

      doc.Load(workFlowDescriptionXmlFilePath);

      String xmlstr = doc.InnerXml;
      bool ret = false;

      return ret;

    }

    /// <summary>
    /// 导入工作流，将定义文档以xml参数传入
    /// </summary>
    /// <param name="workFlowDescriptionXmlFilePath">工作流描述文件的XML路径</param>
    /// <param name="WorkFlowXml">out 保存的工作流XML</param>
    /// <returns></returns>
    public bool SaveWorkFlow(string workFlowDescriptionXmlFilePath, out string WorkFlowXml)
    {
      XmlDocument doc = new XmlDocument();

      doc.Load(workFlowDescriptionXmlFilePath);

      WorkFlowXml = doc.InnerXml;
      bool ret = false;
      return ret;
    }

    #region WorkFlow 成员

    /// <summary>
    /// 根据工作流ID获取工作流的定义信息
    /// </summary>
    /// <param name="workFlowId">工作流ID</param>
    /// <returns></returns>
    public String GetWorkFlowInfo(String workFlowId)
    {
      // Returns the workflow definition information for the given workflow ID as the workflow
      // service returns it.
      return ServerFunctionObject.workFlowService.GetWorkFlowInfo(UserSession, workFlowId);
    }

    public bool DriveWorkFlow(String cardName, string userID, string checkDocID, string checkResult, CheckType CheckType, string CA)
    {
      // Returns true once the service call returns; the card name is not passed on.
      ServerFunctionObject.workFlowService.DriveWorkFlowByExternal(UserSession, userID, checkDocID, checkResult, CheckType, CA);

      return true;
    }

    public bool GetNextNodeID(string checkDocID, string nodeID, out string NextNodeID)
    {
      // The next node ID comes back through the out parameter, and the method returns true once
      // the service call returns.
      NextNodeID = ServerFunctionObject.workFlowService.GetNextNodeID(UserSession, checkDocID, nodeID);

      return true;
    }

    /// <summary>
    /// 获取创建人的主管
    /// </summary>
    /// <param name="CreateUserid"></param>
    /// <param name="DepartManagerID"></param>
    /// <returns></returns>
    public bool GetUserDepartManagerID(string CreateUserid, out string DepartManagerID)
    {
      DepartManagerID = ServerFunctionObject.serviceStub.GetUserDepartManagerID(this.UserSession, CreateUserid);

      return true;
    }

    /// <summary>
    /// 获取CheckDoc的用户表，用于校核工作流在序列中的抓取
    /// </summary>
    /// <param name="CheckDocID"></param>
    /// <param name="NodeID"></param>
    /// <returns></returns>
    public DataTable GetDtNodeUserWithPurviewByCheckDoc(string CheckDocID, string NodeID)
    {

      return ServerFunctionObject.workFlowService.GetDtNodeUserWithPurviewByCheckDoc(this.UserSession, CheckDocID, NodeID);
    }

    /// <summary>
    /// 根据 CheckDocID 获取 DataTable CheckDoc row ,用于在插件中判断单据的状态
    /// </summary>
    /// <param name="CheckDocID"></param>
    /// <returns></returns>
    public DataTable GetDtCheckDoc(string CheckDocID)
    {
      return ServerFunctionObject.workFlowService.GetDtCheckDoc(CheckDocID);
    }


    /// <summary>
    /// 根据该用户的用户ID 获取该人参与工作的流程ID
    /// </summary>
    /// <param name="UserID">用户ID</param>
    /// <returns>空字符串</returns>
    public string GetProcessWithUser(decimal UserID)
    {
      return "";
    }


    public void CreateDirectory(string directoryname)
    {
      // Creates the named directory through the file helper.
      IoFileAndDirectory.createDirectory(directoryname);
    }

    public void DecompressDir(string CompressDir, string desDir)
    {
      // The archive is decrypted and decompressed into the target directory first; the archive
      // file is deleted only after that call returns.
      Compress.DesDecryptDecompressDir(CompressDir, desDir);
      File.Delete(CompressDir);
    }

    #region 工作流新增接口
    /// <summary>
    /// 创建工作流
    /// </summary>
    /// <param name="documentID">申请书ID</param>
    /// <param name="docType">单据类型</param>
    /// <param name="userID">创建工作流用户ID</param>
    /// <param name="isSubmit">是否直接送审</param>
    /// <returns></returns>
    public decimal CreateWorkFlow(decimal documentID, string docType, decimal userID, bool isSubmit)
    {
      string result = string.Empty;
      // The user ID and document ID are sent as strings, and the session comes from the server
      // function object.
      result = ServerFunctionObject.workFlowService.CreateWorkFlow(ServerFunctionObject.UserSession, userID.ToString(), docType, documentID.ToString(), isSubmit);
      // The service result is parsed as a decimal, so a result such as "123" gives 123, and a
      // non-numeric result throws a FormatException.
      return decimal.Parse(result);
    }

    /// <summary>
    /// 获取工作流ID
    /// 
    /// </summary>
    /// <param name="userID">提交申请人员的编号</param>
    /// <param name="docType">单据类型</param>
    /// <returns></returns>
    public string GetWorkFlowID(string userID, string docType)
    {
      object result = ServerFunctionObject.workFlowService.GetWorkFlowIDByUserID(this.UserSession, userID, docType);
      // The workflow ID comes back as an object and is converted with ToString, so a null result
      // throws.
      return result.ToString();
    }


    /// <summary>
    /// 获取该工作流中的审批人员
    /// 
    /// </summary>
    /// <param name="submitUserId">提交人员的ID</param>
    /// <param name="nodeId">审批节点Id</param>
    /// <param name="checkCanReceiveMsg"> bool类型 true 表示为 确认 是指 is 角色（配置为false 但是还是使用的根据表达式进行过滤）false 推送给所有用户 </param>
    /// <returns>用户列表集合</returns>
    public List<decimal> GetNodeUser(decimal submitUserId, decimal nodeId, bool checkCanReceiveMsg)
    {
      return ServerFunctionObject.workFlowService.GetNodeUser(submitUserId, nodeId);
    }

    /// <summary>
    /// 在事务中将工作流单据退回到上一节点
    /// 
    /// </summary>
    /// <param name="checkDocID">过程单ID</param>
    /// <param name="nodeID">节点ID</param>
    /// <param name="checkInfoModel">审批意见信息</param>
    /// <returns>事务的执行结果</returns>
    public string SendWorkFlowDocBackToPreviousNode(string checkDocID, string nodeID, AlveLix.CheckInfoData checkInfoModel)
    {
      // The back-send runs inside the delegate, so it happens within the transaction that ExecTx
      // sets up for this session; the delegate itself returns true.
      object result = ServerFunctionObject.serviceStub.ExecTx(this.UserSession, new Spring.Transaction.Support.TransactionDelegate(delegate(Spring.Transaction.ITransactionStatus txStatus)
      {
        ServerFunctionObject.workFlowService.SendWorkFlowDocBackToPreviousNode(UserSession, checkDocID, nodeID, checkInfoModel);
        return true;
      }));
      // The transaction result is returned as text through ToString.
      return result.ToString();

    }

    /// <summary>
    /// 送审拿回工作流
    /// </summary>
    /// <param name="checkDocID"></param>
    public void FetchWorkFlowDoc(string checkDocID)
    {
      ServerFunctionObject.workFlowService.FetchWorkFlow(this.UserSession, checkDocID);
    }

    /// <summary>
    /// 打回工作流
    /// 
    /// </summary>
    /// <param name="checkDocID"></param>
    /// <param name="CheckInfo"></param>
    /// <param name="BackNodeID"></param>
    public void RejectWorkFlowDoc(string checkDocID, string CheckInfo, string BackNodeID)
    {
      // The rejection is always sent with the Normal check type.
      ServerFunctionObject.workFlowService.RejectWorkFlow(this.UserSession, checkDocID, CheckInfo, BackNodeID, CheckType.Normal);

    }

    /// <summary>
    /// 动态分配审批人员,通过插件的形式调用
    /// </summary>
    /// <param name="CheckDocID"></param>
    /// <param name="NodeID"></param>
    /// <param name="SubmitUserID"></param>
    /// <returns></returns>
    public int AssignCheckUser(string CheckDocID, string NodeID, string SubmitUserID)
    {
      // Returns how many users the service assigned at the node, for example 3 when it returns
      // three user IDs.
      return ServerFunctionObject.workFlowService.AssignCheckUser(this.UserSession, CheckDocID, NodeID).Count;
    }

    /// <summary>
    /// 获取工作流中的节点
    /// </summary>
    /// <param name="checkDocId"></param>
    /// <param name="currentNodeId"></param>
    /// <param name="checkInfoNodeIdList"></param>
    /// <param name="predictNodeIdList"></param>
    public void GetCheckDocNodeList(decimal checkDocId, ref decimal currentNodeId, ref System.Collections.Generic.List<decimal> checkInfoNodeIdList, ref System.Collections.Generic.List<decimal> predictNodeIdList)
    {
      // The current node and both node lists are filled in by the service through the ref
      // arguments.
      ServerFunctionObject.workFlowService.GetCheckDocNodeList(UserSession, checkDocId, ref currentNodeId, ref checkInfoNodeIdList, ref predictNodeIdList);
    }

    /// <summary>
    /// 让工作流重新分配审批人
    /// 
    /// </summary>
    /// <param name="NodeId"></param>
    public void Re_AssignChecker(string NodeId)
    {
      // Asks the workflow service to reassign the approvers of the given node for this session.
      ServerFunctionObject.workFlowService.Re_AssignChecker(this.UserSession, NodeId);
    }

    /// <summary>
    /// 根据用户ID获取到WorkFlowID
    /// 
    /// </summary>
    /// <param name="userID"></param>
    /// <param name="docType"></param>
    /// <returns></returns>
    public string GetWorkFlowIDByUserID(string userID, string docType)
    {
      return ServerFunctionObject.workFlowService.GetWorkFlowIDByUserID(ServerFunctionObject.UserSession, userID, docType);
    }

    /// <summary>
    /// 获取工作流信息(DataSet)
    /// 
    /// </summary>
    /// <param name="workFlowId"></param>
    /// <returns></returns>
    public DataSet GetWorkFlowDataSetInfo(string workFlowId)
    {
      return ServerFunctionObject.workFlowService.GetWorkFlowDataSetInfo(UserSession, workFlowId);
    }

    /// <summary>
    /// 检查是否可以抓取工作流
    /// </summary>
    /// <param name="checkDocId"></param>
    /// <returns>可以抓取时返回true</returns>
    public bool CheckCanFetchWorkFlowDocument(string checkDocId)
    {
      return ServerFunctionObject.workFlowService.CheckCanFetchWorkFlowDocument(UserSession, checkDocId);
    }
    #endregion

    /// <summary>
    /// 检查是否需要校核。该方法做工作流的校核用 校核基础信息
    /// </summary>
    /// <param name="checkDocID">校核文档的ID</param>
    /// <returns></returns>
    public List<String> CheckBeforeDriveWorkFlow(string checkDocID)
    {
      // Returns the list that the workflow service builds when it checks the check document before
      // the workflow is driven.
      return ServerFunctionObject.workFlowService.CheckBeforeDriveWorkFlow(this.UserSession, checkDocID);

    }

    /// <summary>
    /// 工作流驱动
    /// </summary>
    /// <param name="userID">工作流参与人员编号</param>
    /// <param name="checkDocID">工作流实例编号</param>
    /// <param name="checkInfoData">驱动的结果</param>
    public void DriveWorkFlow(string userID, string checkDocID, AlveLix.CheckInfoData checkInfoData)
    {
      ServerFunctionObject.workFlowService.DriveWorkFlow(this.UserSession, userID, checkDocID, checkInfoData);
    }

    /// <summary>
    /// 分配抓取人
    /// </summary>
    /// <param name="checkdocid"></param>
    /// <param name="nodeid"></param>
    public void AssignCheckUser(string checkdocid, string nodeid)
    {
      ServerFunctionObject.workFlowService.AssignCheckUser(this.UserSession, checkdocid, nodeid);
    }


    /// <summary>
    /// 获取指定校核文档和节点ID的流程校核人 
    /// </summary>
    /// <param name="CheckDocID"></param>
    /// <param name="NodeID"></param>
    /// <returns></returns>
    public List<String> GetChecker(string CheckDocID, string NodeID)
    {
      // Passes an empty set of assigned users, so the checkers come only from the check document
      // and node.
      return ServerFunctionObject.workFlowService.GetChecker(this.UserSession, CheckDocID, NodeID, "");
    }

    /// <summary>
    /// 查看当前节点的校审人：返回单据在该节点的审批人ID，以逗号分隔；单据未进入流程时返回空字符串
    /// </summary>
    public string GetDocumentInfoByNodeID(decimal nodeId, string cardName, decimal documentId)
    {
      // The document ID is formatted with the invariant culture so that its digits do not depend
      // on the server locale, and single quotes in the card name are doubled to keep the name
      // inside the SQL string literal.
      string sql = "select id from ad_checkdoc where documentid=" + documentId.ToString(System.Globalization.CultureInfo.InvariantCulture) + " and doctablename='" + cardName.Replace("'", "''") + "'";
      DataTable dtCheckDoc = ServerFunctionObject.serviceStub.DomainDao.selectSqlWithoutCheck(sql, null).Tables[0];
      // A document with no check document row has not entered the workflow, so the result is an
      // empty string.
      if (dtCheckDoc.Rows.Count == 0)
      {
        return "";
      }
      // Only the first matching check document is used, and its checker IDs are joined with
      // commas, for example "12,15".
      return string.Join(",", GetChecker(dtCheckDoc.Rows[0]["id"].ToString(), nodeId.ToString(System.Globalization.CultureInfo.InvariantCulture)));
    }
    #endregion
  }
}
