/*
 * Registers server-side plug-in objects with a Spring.NET container through code-based
 * configuration. The container creates this class, then runs its PostConstruct method, and calls
 * an ObjectDef method whenever the object it defines is needed, registering the result under that
 * method's name. Most definitions are marked singleton, so the container keeps one instance per
 * method. The two expression-function definitions have no Scope attribute and take the container's
 * default scope. No factory method takes arguments or calls another, so every object is built with
 * its parameterless constructor and shares no state through this class.
 */
using System.Data.Common;
using System.Data.OleDb;
using System.Runtime.CompilerServices;
using ICSServerFunction;
using PanSchema.DomainObject;
using VelnoNor.Extensions.PlugIn.GovServerFunction;
using AlveLix;
using PanServerExternalFunction;
using VelnoNor.Server.Common;
using BranoLor;
using DalraRel;
using ExternalServerFunction;
using govServerFunction;
using VelneVo;
using BudgetManChecker;
using Spring.Objects.Factory.Attributes;
using Spring.Objects.Factory.Support;
using Spring.Context.Attributes;

namespace VelnoNor.Extensions.PlugIn
{
    /// <summary>
    /// Marks the class as a source of object definitions, so the container reads its ObjectDef
    /// methods instead of an XML object list.
    /// </summary>
    [ConfigurationAttribute]
    public class PlugInConfiguration
    {
        /// <summary>
        /// 日志处理
        /// </summary>
        static readonly Common.Logging.ILog LOG = Common.Logging.LogManager.GetLogger(typeof(PlugInConfiguration));

        /// <summary>
        /// Runs once when the container instantiates the configuration, before any object defined
        /// here is built.
        /// </summary>
        public PlugInConfiguration()
        {
            // Logged at Fatal level so the startup trace is recorded even when the configured
            // threshold drops lower levels.
            LOG.Fatal("PlugInConfiguration");
        }

        /// <summary>
        /// Called by the container after construction and injection, so its log line always follows
        /// the constructor's.
        /// </summary>
        [PostConstructAttribute]
        public void PlugInConfigurationInit()
        {
            LOG.Fatal("PlugInConfiguration-Init");
        }

        #region 用户自定义服务方法

        #region 预算检查
        /// <summary>
        /// Each factory method is public and virtual so the container can override it; with
        /// singleton scope, repeated requests for the name return the instance created on the first
        /// call instead of running the body again.
        /// </summary>
        [ObjectDefAttribute]
        [Scope(ObjectScope.Singleton)]
        public virtual BudgetManChecker.BudgetManagerChecker BudgetManagerChecker()
        {
            // The object is created with no arguments; anything it needs must come from its own
            // constructor or later injection, not from this method.
            return new BudgetManChecker.BudgetManagerChecker();
        }
        #endregion

        #region 政采服务函数
        /// <summary>
        /// The method name doubles as the object name, so renaming the method changes the name that
        /// other definitions and lookups must use.
        /// </summary>
        [ObjectDefAttribute]
        [Scope(ObjectScope.Singleton)]
        public virtual TopicServerFunction TopicServerFunction()
        {
            return new TopicServerFunction();
        }

        [ObjectDefAttribute]
        [Scope(ObjectScope.Singleton)]
        public virtual PurContractServerFunction PurContractServerFunction()
        {
            return new PurContractServerFunction();
        }
        #endregion

        #region gov
        //资产入库
        [ObjectDefAttribute]
        [Scope(ObjectScope.Singleton)]
        public virtual AssetManager AssetManager()
        {
            return new AssetManager();
        }
        [ObjectDefAttribute]
        [Scope(ObjectScope.Singleton)]
        public virtual AssetServerFunction AssetServerFunction()
        {
            return new AssetServerFunction();
        }

        //政采附件上传
        [ObjectDefAttribute]
        [Scope(ObjectScope.Singleton)]
        public virtual AttacherServerFunction AttacherServerFunction()
        {
            return new AttacherServerFunction();
        }
        //文档状态更新
        [ObjectDefAttribute]
        [Scope(ObjectScope.Singleton)]
        public virtual BDAServerFunction BDAServerFunction()
        {
            return new BDAServerFunction();
        }
        //预算结转外部服务函数
        [ObjectDefAttribute]
        [Scope(ObjectScope.Singleton)]
        public virtual BudgetReleaseServerFunction BudgetReleaseServerFunction()
        {
            return new BudgetReleaseServerFunction();
        }
        //收付费（新单生成原始凭单）
        [ObjectDefAttribute]
        [Scope(ObjectScope.Singleton)]
        public virtual CloseAccountsServerFunction CloseAccountsServerFunction()
        {
            return new CloseAccountsServerFunction();
        }
        //合同信息 客户-服务器
        [ObjectDefAttribute]
        [Scope(ObjectScope.Singleton)]
        public virtual CotractServerFunction CotractServerFunction()
        {
            return new CotractServerFunction();
        }
        //文档查询
        [ObjectDefAttribute]
        [Scope(ObjectScope.Singleton)]
        public virtual DocSearchServerFunction DocSearchServerFunction()
        {
            return new DocSearchServerFunction();
        }
        //预算分配单（函数）
        [ObjectDefAttribute]
        [Scope(ObjectScope.Singleton)]
        public virtual GA_ExternalServer GA_ExternalServer()
        {
            return new GA_ExternalServer();
        }
        //物资服务(入库函数取出)
        [ObjectDefAttribute]
        [Scope(ObjectScope.Singleton)]
        public virtual MaterialServerFunction MaterialServerFunction()
        {
            return new MaterialServerFunction();
        }
        //收付费(付费成功后更改合同状态为已支付费用)
        [ObjectDefAttribute]
        [Scope(ObjectScope.Singleton)]
        public virtual PayServerFunction PayServerFunction()
        {
            return new PayServerFunction();
        }
        #endregion

        #region ICS——补充
        [ObjectDefAttribute]
        [Scope(ObjectScope.Singleton)]
        public virtual ICSServerClass ICSServerClass()
        {
            return new ICSServerClass();
        }
        /// <summary>
        /// The type is written with its namespace so this definition always uses the
        /// ICSServerFunction type, whatever other imported namespaces contain.
        /// </summary>
        [ObjectDefAttribute]
        [Scope(ObjectScope.Singleton)]
        public virtual ICSServerFunction.ApplyLedger ApplyLedger()
        {
            return new ICSServerFunction.ApplyLedger();
        }
        [ObjectDefAttribute]
        [Scope(ObjectScope.Singleton)]
        public virtual BussinessWarning BussinessWarning()
        {
            return new BussinessWarning();
        }
        #endregion
        #region 预算
        [ObjectDefAttribute]
        [Scope(ObjectScope.Singleton)]
        public virtual BudgetFunction BudgetFunction()
        {
            // Storing the new instance in a local before returning it has the same effect as
            // returning it directly, as in the earlier definitions.
            BudgetFunction budgetFunction = new BudgetFunction();
            return budgetFunction;
        }
        [ObjectDefAttribute]
        [Scope(ObjectScope.Singleton)]
        public virtual BudgetFunction2 BudgetFunction2()
        {
            BudgetFunction2 budgetFunction = new BudgetFunction2();
            return budgetFunction;
        }
        /// <summary>
        /// 预算分配单（函数）
        /// </summary>
        [ObjectDefAttribute]
        [Scope(ObjectScope.Singleton)]
        public virtual BudgetServiceExternal BudgetServiceExternal()
        {
            BudgetServiceExternal budgetServiceExternal = new BudgetServiceExternal();
            return budgetServiceExternal;
        }
        #endregion

        #region 财务凭证生成服务函数
        /// <summary>
        /// 生成财务凭证
        /// </summary>
        [ObjectDefAttribute]
        [Scope(ObjectScope.Singleton)]
        public virtual SelnoTiaServerFunction SelnoTiaServerFunction()
        {
            SelnoTiaServerFunction selnoTia = new SelnoTiaServerFunction();
            return selnoTia;
        }
        #endregion
        #region 发布公告中重新生成供应商
        /// <summary>
        /// 发布招标文件生成供应商
        /// </summary>
        [ObjectDefAttribute]
        [Scope(ObjectScope.Singleton)]
        public virtual PubNoticeServerFunction PubNoticeServerFunction()
        {
            PubNoticeServerFunction pubNotice = new PubNoticeServerFunction();
            return pubNotice;
        }
        #endregion

        /// <summary>
        /// runExpression2方法自定义函数
        /// </summary>
        [ObjectDefAttribute]
        public virtual ExpressionRunAggregationFunction ExpressionRunAggregationFunction()
        {
            // Without a Scope attribute this definition follows the container's default scope;
            // adding Singleton would pin it to one shared instance like the others.
            ExpressionRunAggregationFunction expressionRunFunction = new ExpressionRunAggregationFunction();
            return expressionRunFunction;
        }
        [ObjectDefAttribute]
        public virtual ExpressionRunFunction ExpressionRunFunction()
        {
            // Defined the same way as the aggregation function above, with the same default scope
            // and a separate object name.
            ExpressionRunFunction expressionRunFunction = new ExpressionRunFunction();
            return expressionRunFunction;
        }
        #region 学校审批修改
        [ObjectDefAttribute]
        [Scope(ObjectScope.Singleton)]
        public virtual AppointCheckerOnServer AppointCheckerOnServer()
        {
            // Like the other definitions in this region, it is created empty and returned without
            // configuration, so its behaviour depends only on its own type.
            AppointCheckerOnServer appointCheckerOnServer = new AppointCheckerOnServer();
            return appointCheckerOnServer;
        }


        [ObjectDefAttribute]
        [Scope(ObjectScope.Singleton)]
        public virtual DBProcess DBProcess()
        {
            // As a singleton, one instance serves every caller, so any state kept in its fields is
            // shared across all requests.
            DBProcess dBProcess = new DBProcess();
            return dBProcess;
        }

        [ObjectDefAttribute]
        [Scope(ObjectScope.Singleton)]
        public virtual OAGetChecker OAGetChecker()
        {
            OAGetChecker oAGetChecker = new OAGetChecker();
            return oAGetChecker;
        }
        [ObjectDefAttribute]
        [Scope(ObjectScope.Singleton)]
        public virtual ProcessExecutive ProcessExecutive()
        {
            ProcessExecutive processExecutive = new ProcessExecutive();
            return processExecutive;
        }

        [ObjectDefAttribute]
        [Scope(ObjectScope.Singleton)]
        public virtual Substitute Substitute()
        {
            Substitute substitute = new Substitute();
            return substitute;
        }

        [ObjectDefAttribute]
        [Scope(ObjectScope.Singleton)]
        public virtual WorkflowCondition WorkflowCondition()
        {
            WorkflowCondition workflowCondition = new WorkflowCondition();
            return workflowCondition;
        }
        [ObjectDefAttribute]
        [Scope(ObjectScope.Singleton)]
        public virtual SpecifyCheckUser.CheckUser CheckUser()
        {
            SpecifyCheckUser.CheckUser checkUser = new SpecifyCheckUser.CheckUser();
            return checkUser;
        }

        #endregion
        #endregion
    }
}
