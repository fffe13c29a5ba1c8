/*
 * Gives typed access to objects defined in the Spring.NET application context. The context is
 * fetched from ContextRegistry the first time ApplicationContext is read and is kept in a static
 * field for the life of the process. The typed getters cast with as, so an object of the wrong
 * type comes back as null rather than throwing.
 */
using VelnoNor.Service;

namespace VelnoNor.Service
{
    public class ServiceObjectFactory
    {
        private static Spring.Context.IApplicationContext _ApplicationContext;
        /// <summary>
        /// Object names looked up in the context; GetWorkFlowService is the one getter that uses a
        /// literal name instead of a constant.
        /// </summary>
        public const string AttacherService = "AttacherServiceStub";
        public const string AuthorityService = "AuthorityServiceStub";
        public const string MetaService = "MetaServiceStub";
        public const string ReportService = "ReportServiceStub";
        public const string SysFuncService = "SysFuncServiceStub";
        public const string TaskService = "TaskManager";
        public const string PanService = "PanServiceStub";

        public static IAttacherServiceStub GetAttacherService()
        {
            return ApplicationContext.GetObject(AttacherService) as IAttacherServiceStub;
        }

        public static IAuthorityServiceStub GetAuthorityService()
        {
            return ApplicationContext.GetObject(AuthorityService) as IAuthorityServiceStub;
        }

        public static IMetaServiceStub GetMetaService()
        {

            return ApplicationContext.GetObject(MetaService) as IMetaServiceStub;
        }

        public static IReportServiceStub GetReportService()
        {
            return ApplicationContext.GetObject(ReportService) as IReportServiceStub;
        }

        public static ISysFuncServiceStub GetsysFuncService()
        {
            return ApplicationContext.GetObject(SysFuncService) as ISysFuncServiceStub;
        }

        public static IPanServiceStub GetpanService()
        {
            return ApplicationContext.GetObject(PanService) as IPanServiceStub;
        }

        public static IWorkFlowService GetWorkFlowService()
        {
            return ApplicationContext.GetObject("WorkFlowService") as IWorkFlowService;
        }

        /// <summary>
        /// TaskManager is resolved here only on demand; RunServerFunctionClass.InitService does not
        /// request it.
        /// </summary>
        public static ITaskManager GetTaskManagerService()
        {
            return ApplicationContext.GetObject(TaskService) as ITaskManager;
        }

        public static object GetObject(string name)
        {
            // Checking ContainsObject first lets an unknown name return null instead of reaching
            // GetObject.
            if (ApplicationContext.ContainsObject(name))
            {
                return ApplicationContext.GetObject(name);
            }
            else
            {
                return null;
            }
        }
        
        public static Spring.Context.IApplicationContext ApplicationContext
        {
            get
            {
                // The registry is queried only while the field is still null, so later calls reuse
                // the first context.
                if (_ApplicationContext == null)
                {
                    _ApplicationContext = Spring.Context.Support.ContextRegistry.GetContext();
                }
                return _ApplicationContext;
            }
        }
    }
}
